/*
 * Contract for package work at two levels: packages installed in one or more applications, and
 * packages held in repositories reached by full address. Installed-package queries take lists of
 * application ids, while install, uninstall, update, restore and install-all act on one
 * application id. Repository queries return paged search results, version lists and version
 * details, either one at a time or in batches.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;

// ReSharper disable CheckNamespace

namespace Mimedor.BralaVo.Agent
{
    /// <summary>
    /// Agent service that integrates with Asset Repositories to resolve etc.
    /// </summary>
    public interface ILocalPackageManagerService
    {
        /// <summary>
        /// Takes a list of application ids, so one call can query several applications.
        /// </summary>
        Task<List<InstalledModuleSearchResultDTO>> SearchInstalledPackages(List<string> applicationIds, string searchString, CancellationToken cancellationToken = default);
        Task<List<InstalledPackageDetailsDTO>> GetInstalledPackageDetails(List<string> applicationIds, string packageId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Install and update return ModuleVersionChangedDTO lists, while uninstall returns
        /// ModuleIdentifierDTO lists.
        /// </summary>
        Task<List<ModuleVersionChangedDTO>> InstallPackage(string applicationId, PackageInstallDTO packageFile, CancellationToken cancellationToken = default);
        Task<List<ModuleIdentifierDTO>> UninstallPackage(string applicationId, ModuleUninstallDTO details, CancellationToken cancellationToken = default);
        Task<List<ModuleVersionChangedDTO>> UpdatePackage(string applicationId, PackageUpdateDTO packageFile, CancellationToken cancellationToken = default);

        /// <summary>
        /// Needs only a package path, with no application id or repository address.
        /// </summary>
        Task<ExtractedPackageDetailsDTO> ExtractPackage(string packagePath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Repository calls take a full address, unlike the asset repository address used by the
        /// template and sample services.
        /// </summary>
        Task<PagedResultDTO<PackageSearchResultDTO>> SearchPackages(string packageRepositoryFullAddress, string searchString, bool includePrerelease, bool includeIncompatible, PagedSearchCriteriaDTO pagingCriteria, CancellationToken cancellationToken = default);
        Task<PackageFileDTO> DownloadPackage(string packageRepositoryFullAddress, string packageId, string version, CancellationToken cancellationToken = default);
        /// <summary>
        /// Gives a single bool for the whole application instead of per-package results.
        /// </summary>
        Task<bool> RestoreAll(string applicationId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Pairs a preferred repository with ModuleDto minimum versions and returns no result.
        /// </summary>
        Task InstallAll(string applicationId, string preferredRepository, List<ModuleDto> minimumDependencyVersions, CancellationToken cancellationToken = default);
        /// <summary>
        /// Reverse dependency query over several applications and module ids at once.
        /// </summary>
        Task<List<InstalledModuleSearchResultDTO>> GetPackagesThatDependOn(List<string> applicationIds, List<string> moduleIds, CancellationToken cancellationToken = default);
        Task<List<ModuleVersionDTO>> GetVersions(string repositoryFullAddress, string identifier, bool includePrerelease, bool includeIncompatible, CancellationToken cancellationToken = default);
        Task<PackageVersionDetailsDTO> GetVersionDetails(string repositoryFullAddress, string identifier, string version, CancellationToken cancellationToken = default);
        /// <summary>
        /// Batch form of GetVersionDetails: one repository and many module identifiers in a single
        /// call.
        /// </summary>
        Task<List<PackageVersionDetailsDTO>> GetVersionDetailsForMultiple(string repositoryFullAddress, List<ModuleIdentifierDTO> modules, CancellationToken cancellationToken = default);
        Task<List<InstalledModuleSearchResultDTO>> GetDependenciesSafeToUninstall(List<string> applicationIds, List<string> moduleIds, CancellationToken cancellationToken = default);
        Task<List<string>> GetApplicationsUsingModules(List<ModuleIdentifierDTO> modules, CancellationToken cancellationToken = default);
        /// <summary>
        /// The only call here spanning many applications with per-application DTOs in and a list of
        /// result DTOs out.
        /// </summary>
        Task<List<UpdatePackagesApplicationResultDto>> UpdatePackages(string preferredRepository, bool forceReinstallCache, List<UpdatePackagesApplicationDto> applications, CancellationToken cancellationToken = default);
    }
}
