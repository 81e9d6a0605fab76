/*
 * Fetches the details of a single package version from a module repository and maps them into one
 * transfer object. Handle resolves the repository from the given address and awaits one lookup. It
 * then copies the fields across, turning each dependency's module identifier and version spec into
 * its own dependency entry.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.Services;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers
{
    public class GetVersionDetailsSCH
    {
        private readonly IModuleRepositoryProvider _moduleRepositoryProvider;

        public GetVersionDetailsSCH(IModuleRepositoryProvider moduleRepositoryProvider)
        {
            _moduleRepositoryProvider = moduleRepositoryProvider;
        }

        /// <summary>
        /// Gets the details and dependencies of a given package by ID and version.
        /// </summary>
        public async Task<PackageVersionDetailsDTO> Handle(string repositoryFullAddress, string identifier, string version, CancellationToken cancellationToken = default)
        {
            // The address chooses which repository answers, and it is resolved on every call; only
            // the provider is held by the class.
            var packageRepository = _moduleRepositoryProvider.Resolve(repositoryFullAddress);
            // The caller's cancellation token is handed to the repository lookup.
            var result = await packageRepository.GetModuleVersionDetails(identifier, version, cancellationToken);
            // Dependencies are copied into a new list, and each version spec is passed through as
            // given rather than resolved to a concrete version. Compatibility and the minimum
            // license are taken from the repository's result, not computed here.
            return (PackageVersionDetailsDTO.Create(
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
                                minimumLicenseRequired: result.MinimumLicenseRequired));
        }
    }
}
