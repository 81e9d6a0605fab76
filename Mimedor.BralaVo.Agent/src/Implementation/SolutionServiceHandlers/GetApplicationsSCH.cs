/*
 * Loads a solution straight from a path and turns each of its application references into a lookup
 * DTO. Each referenced application is read through a persistence manager built over that one
 * solution. Because everything comes from the given path, the result does not depend on whichever
 * solution the shared context currently holds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Agent.Implementation.SolutionServiceHandlers
{
    public class GetApplicationsSCH
    {
        /// <summary>
        /// No dependencies are injected. Every call builds its own solution and persistence
        /// objects.
        /// </summary>
        public GetApplicationsSCH()
        {
        }

        public async Task<List<ApplicationLookupDTO>> Handle(string absolutePath, CancellationToken cancellationToken = default)
        {
            var solution = SolutionPersistable.Load(absolutePath);
            // StaticSolutionContext wraps the solution just loaded, so the manager resolves
            // application ids against this solution rather than any shared context.
            var applicationPersistenceManager = new ApplicationPersistenceManager(new StaticSolutionContext(solution));

            // Produces one DTO per reference, in reference order, and an empty reference list
            // yields an empty list. ToList forces every application lookup to happen before the
            // method returns.
            return solution.ApplicationReferences
                .Select(reference =>
                {
                    // Each reference costs a separate GetApplication call on the local manager.
                    var application = applicationPersistenceManager.GetApplication(reference.Id);

                    // SolutionFolder comes from the reference and every other field from the
                    // application itself. templateId is null when the application has no template.
                    return ApplicationLookupDTO.Create(
                        id: application.Id,
                        name: application.Name,
                        description: application.Description,
                        relativeLocation: application.RelativeLocation,
                        solutionFolder: reference.SolutionFolder,
                        icon: application.Icon,
                        iconType: application.IconType,
                        absolutePath: application.AbsolutePath,
                        isCompatibleWithClientVersion: application.IsCompatibleWithClientVersion,
                        minClientVersion: application.MinClientVersion,
                        templateId: application.ApplicationTemplate?.Id,
                        metadataLocations: application.MetadataLocations.MapToDTO<ApplicationMetadataLocation, ApplicationMetadataDTO>());
                })
                .ToList();
        }
    }
}
