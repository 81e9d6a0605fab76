/*
 * Lists the applications known to the persistence manager as lookup DTOs. The manager supplies the
 * ApplicationPersistable list, and the generic mapper converts it into a List of
 * ApplicationLookupDTO.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Agent.Implementation.ApplicationServiceHandlers;

public class LookupApplicationsSCH
{
    private readonly IApplicationPersistenceManager _applicationPersistenceManager;

    public LookupApplicationsSCH(IApplicationPersistenceManager applicationPersistenceManager)
    {
        _applicationPersistenceManager = applicationPersistenceManager;
    }

    /// <summary>
    /// Nothing is awaited, so the whole list is built before the returned task completes.
    /// </summary>
    public async Task<List<ApplicationLookupDTO>> Handle(CancellationToken cancellationToken = default)
    {
        // Maps every application the persistence manager finds to a lookup DTO.
        return _applicationPersistenceManager.LookupApplications().MapToDTO<ApplicationPersistable, ApplicationLookupDTO>();
    }
}
