/*
 * Returns an application's settings as a DTO. The application is fetched by id from the
 * persistence manager, and the generic mapper turns the ApplicationPersistable into an
 * ApplicationSettingsDTO.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Agent.Implementation.ApplicationServiceHandlers;

public class GetConfigurationSCH
{
    private readonly IApplicationPersistenceManager _applicationPersistenceManager;

    public GetConfigurationSCH(IApplicationPersistenceManager applicationPersistenceManager)
    {
        _applicationPersistenceManager = applicationPersistenceManager;
    }

    /// <summary>
    /// Runs synchronously because nothing is awaited; a failed lookup or mapping faults the
    /// returned task instead of throwing at the call.
    /// </summary>
    public async Task<ApplicationSettingsDTO> Handle(string applicationId, CancellationToken cancellationToken = default)
    {
        // Returns the mapped settings of the application with the given id.
        return _applicationPersistenceManager.GetApplication(applicationId).MapToDTO<ApplicationPersistable, ApplicationSettingsDTO>();
    }
}
