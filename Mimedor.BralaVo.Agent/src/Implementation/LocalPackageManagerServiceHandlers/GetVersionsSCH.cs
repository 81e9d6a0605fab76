/*
 * Lists the versions of one package available from a module repository, each with its
 * compatibility flag and minimum license. Handle resolves the repository from its address, passes
 * the two filter flags and this client's version to the lookup, and maps each returned entry to a
 * DTO.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.BralaVo.Common;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers
{
    public class GetVersionsSCH
    {
        private readonly IModuleRepositoryProvider _moduleRepositoryProvider;

        public GetVersionsSCH(IModuleRepositoryProvider moduleRepositoryProvider)
        {
            _moduleRepositoryProvider = moduleRepositoryProvider;
        }

        /// <summary>
        /// Gets versions for a package.
        /// </summary>
        public async Task<List<ModuleVersionDTO>> Handle(string repositoryFullAddress, string identifier, bool includePrerelease, bool includeIncompatible, CancellationToken cancellationToken = default)
        {
            var moduleRepository = _moduleRepositoryProvider.Resolve(repositoryFullAddress);
            // The running client's version travels with the prerelease and incompatibility
            // filters. Which versions are returned, and how each is marked compatible, is decided
            // by the repository.
            var result = await moduleRepository.GetModuleVersions(
                identifier,
                includePrerelease,
                includeIncompatible,
                ClientVersion.Version,
                cancellationToken);
            // Entries keep the repository's order, and only version, compatibility and minimum
            // license are carried over.
            return result.Select(x => ModuleVersionDTO.Create(
                version: x.Version,
                isCompatible: x.IsCompatible, minimumLicenseRequired: x.MinimumLicenseRequired))
                .ToList();
        }
    }
}
