/*
 * Fetches version details for a batch of packages from one module repository and maps them to
 * transfer objects. Handle resolves the repository from its address and starts one details request
 * per requested identifier and version. It awaits all requests together, drops results that came
 * back null, and converts each remaining one, including its dependency list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.Services;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers
{
    public class GetVersionDetailsForMultipleSCH
    {
        private readonly IModuleRepositoryProvider _moduleRepositoryProvider;

        public GetVersionDetailsForMultipleSCH(IModuleRepositoryProvider moduleRepositoryProvider)
        {
            _moduleRepositoryProvider = moduleRepositoryProvider;
        }

        /// <summary>
        /// Gets the details and dependencies of the given packages by ID and version.
        /// </summary>
        public async Task<List<PackageVersionDetailsDTO>> Handle(string repositoryFullAddress, List<ModuleIdentifierDTO> modules, CancellationToken cancellationToken = default)
        {
            // The repository is resolved once and shared by every request in the batch.
            var packageRepository = _moduleRepositoryProvider.Resolve(repositoryFullAddress);
            // Task.WhenAll runs the lookups concurrently and returns their results in the order of
            // modules. The output therefore follows the request order, minus any package returned
            // as null. An empty modules list gives an empty result. If any lookup faults, awaiting
            // WhenAll rethrows and no list is returned.
            return (await Task.WhenAll(modules.Select(x => packageRepository.GetModuleVersionDetails(x.Id, x.Version, cancellationToken))))
                .Where(x => x is not null)
                .Select(
                    result => PackageVersionDetailsDTO.Create(
                        identifier: result.Identifier,
                        version: result.Version,
                        description: result.Description,
                        iconUrl: result.IconUrl,
                        publishedDate: result.PublishedDate,
                        authors: result.Authors,
                        projectUrl: result.ProjectUrl,
                        tags: result.Tags,
                        releaseNotes: result.ReleaseNotes,
                        supportedClientVersions: result.SupportedClientVersions,
                        dependencies: result.Dependencies.Select(x => PackageVersionDetailsDependencyDTO.Create(
                            identifier: x.ModuleIdentifier,
                            version: x.VersionSpec)).ToList(),
                        isCompatible: result.IsCompatible,
                        minimumLicenseRequired: result.MinimumLicenseRequired))
                .ToList();
        }
    }
}
