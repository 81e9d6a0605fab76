/*
 * Turns an application path into a lookup DTO through the generic mapper, which here is given only
 * the target type.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.ApplicationServiceHandlers;

public class LookupApplicationSCH
{
    /// <summary>
    /// Synchronous despite being async, so load and mapping failures come back as a faulted task.
    /// </summary>
    public async Task<ApplicationLookupDTO> Handle(string applicationPath, CancellationToken cancellationToken = default)
    {
        // Loads the application from its path on disk, not from the solution.
        return ApplicationPersistable.Load(applicationPath).MapToDTO<ApplicationLookupDTO>();
    }
}
