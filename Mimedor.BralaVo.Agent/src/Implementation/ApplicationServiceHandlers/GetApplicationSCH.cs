/*
 * Builds the DTO for one application id. The application is read through the solution context, and
 * the result combines the application's own fields with the context's current solution identity.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.ApplicationServiceHandlers;

public class GetApplicationSCH
{
    private readonly ISolutionContext _solutionContext;

    public GetApplicationSCH(ISolutionContext solutionContext)
    {
        _solutionContext = solutionContext;
    }

    /// <summary>
    /// Nothing is awaited, so the lookup and the mapping run synchronously, and any exception is
    /// carried by the returned task.
    /// </summary>
    public async Task<ApplicationDTO> Handle(string applicationId, CancellationToken cancellationToken = default)
    {
        // The template id below is null when the application has no template, because of the
        // null-conditional access; metadata locations go through the generic mapper.
        var application = _solutionContext.GetApplication(applicationId);
        // Solution id and name come from the injected context, not from the application.
        return ApplicationDTO.Create(
            id: application.Id,
            name: application.Name,
            solutionId: _solutionContext.Solution.Id,
            solutionName: _solutionContext.Solution.Name,
            directoryPath: application.DirectoryPath,
            absolutePath: application.AbsolutePath,
            templateId: application.ApplicationTemplate?.Id,
            metadataLocations: application.MetadataLocations.MapToDTO<ApplicationMetadataLocation, ApplicationMetadataDTO>());
    }
}
