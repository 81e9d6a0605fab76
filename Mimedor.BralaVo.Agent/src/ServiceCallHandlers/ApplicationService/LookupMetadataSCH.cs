/*
 * Builds a flat list of metadata lookups across every application returned by the persistence
 * manager. Each entry carries the application's id and name, the metadata location's id, and
 * MetadataType.ByLocation as its type.
 */
using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Agent.ServiceCallHandlers.ApplicationService;

public class LookupMetadataSCH
{
    private readonly IApplicationPersistenceManager _applicationPersistenceManager;

    public LookupMetadataSCH(
        IApplicationPersistenceManager applicationPersistenceManager)
    {
        _applicationPersistenceManager = applicationPersistenceManager;
    }

    public List<MetadataLookupDTO> Handle(List<MetadataType> metadataTypes)
    {
        // SelectMany yields one DTO per metadata location, paired with its owning application. For
        // example, applications with 2 and 3 locations give 5 DTOs, and an application with no
        // locations adds none.
        return _applicationPersistenceManager.LookupApplications()
            .SelectMany(x => x.MetadataLocations, (application, metadata) =>
                MetadataLookupDTO.Create(
                    applicationId: application.Id,
                    applicationName: application.Name,
                    metadataId: metadata.Id,
                    metadataType: MetadataType.ByLocation))
                .ToList();
    }
}
