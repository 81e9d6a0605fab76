/*
 * Forwards every package-management operation to its own handler. Each method resolves the
 * matching handler type from the injected service provider at call time, passes the arguments
 * through unchanged and in the same order, and awaits the handler's result. Every method follows
 * this same path, so the class holds no logic or state of its own beyond the provider. Any
 * ordering between calls is left to the handlers and the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimedor.BralaVo.Agent.Implementation
{
    public class LocalPackageManagerService : ILocalPackageManagerService
    {
        /// <summary>
        /// Captured once. Handlers are looked up per call rather than injected, so a handler's
        /// lifetime is governed by its container registration. The facade can also be constructed
        /// before a handler is registered; the failure only appears when the method that needs that
        /// handler is called.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public LocalPackageManagerService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task<List<InstalledModuleSearchResultDTO>> SearchInstalledPackages(List<string> applicationIds, string searchString, CancellationToken cancellationToken = default)
        {
            // The application id list and search string reach the handler untouched. Null or empty
            // lists are not checked here, so how they are treated is up to the handler.
            return await _serviceProvider.GetRequiredService<SearchInstalledPackagesSCH>().Handle(applicationIds, searchString, cancellationToken);
        }

        public async Task<List<InstalledPackageDetailsDTO>> GetInstalledPackageDetails(List<string> applicationIds, string packageId, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetInstalledPackageDetailsSCH>().Handle(applicationIds, packageId, cancellationToken);
        }

        public async Task<List<ModuleVersionChangedDTO>> InstallPackage(string applicationId, PackageInstallDTO packageFile, CancellationToken cancellationToken = default)
        {
            // If the handler is missing from the container, GetRequiredService throws
            // InvalidOperationException, which this async method captures in the returned task.
            return await _serviceProvider.GetRequiredService<InstallPackageSCH>().Handle(applicationId, packageFile, cancellationToken);
        }

        public async Task<List<ModuleIdentifierDTO>> UninstallPackage(string applicationId, ModuleUninstallDTO details, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<UninstallPackageSCH>().Handle(applicationId, details, cancellationToken);
        }

        public async Task<List<ModuleVersionChangedDTO>> UpdatePackage(string applicationId, PackageUpdateDTO packageFile, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<UpdatePackageSCH>().Handle(applicationId, packageFile, cancellationToken);
        }

        public async Task<ExtractedPackageDetailsDTO> ExtractPackage(string packagePath, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<ExtractPackageSCH>().Handle(packagePath, cancellationToken);
        }

        public async Task<PagedResultDTO<PackageSearchResultDTO>> SearchPackages(string packageRepositoryFullAddress, string searchString, bool includePrerelease, bool includeIncompatible, PagedSearchCriteriaDTO pagingCriteria, CancellationToken cancellationToken = default)
        {
            // Paging criteria and the prerelease and incompatibility flags are passed along
            // without defaults or validation. The shape of the returned page comes entirely from
            // the handler.
            return await _serviceProvider.GetRequiredService<SearchPackagesSCH>().Handle(packageRepositoryFullAddress, searchString, includePrerelease, includeIncompatible, pagingCriteria, cancellationToken);
        }

        public async Task<PackageFileDTO> DownloadPackage(string packageRepositoryFullAddress, string packageId, string version, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<DownloadPackageSCH>().Handle(packageRepositoryFullAddress, packageId, version, cancellationToken);
        }

        public async Task<bool> RestoreAll(string applicationId, CancellationToken cancellationToken = default)
        {
            // The boolean result is exactly what the handler returns; this method adds no
            // interpretation of true or false.
            return await _serviceProvider.GetRequiredService<RestoreAllSCH>().Handle(applicationId, cancellationToken);
        }

        public async Task InstallAll(string applicationId, string preferredRepository, List<ModuleDto> minimumDependencyVersions, CancellationToken cancellationToken = default)
        {
            // This operation has no result value. The returned task completes when the handler's
            // task completes and faults if that task faults.
            await _serviceProvider.GetRequiredService<InstallAllSCH>().Handle(applicationId, preferredRepository, minimumDependencyVersions, cancellationToken);
        }

        public async Task<List<InstalledModuleSearchResultDTO>> GetPackagesThatDependOn(List<string> applicationIds, List<string> moduleIds, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetPackagesThatDependOnSCH>().Handle(applicationIds, moduleIds, cancellationToken);
        }

        public async Task<List<ModuleVersionDTO>> GetVersions(string repositoryFullAddress, string identifier, bool includePrerelease, bool includeIncompatible, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetVersionsSCH>().Handle(repositoryFullAddress, identifier, includePrerelease, includeIncompatible, cancellationToken);
        }

        public async Task<PackageVersionDetailsDTO> GetVersionDetails(string repositoryFullAddress, string identifier, string version, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetVersionDetailsSCH>().Handle(repositoryFullAddress, identifier, version, cancellationToken);
        }

        public async Task<List<PackageVersionDetailsDTO>> GetVersionDetailsForMultiple(string repositoryFullAddress, List<ModuleIdentifierDTO> modules, CancellationToken cancellationToken = default)
        {
            // The module list is passed as the same reference the caller supplied, since this
            // method does not copy it.
            return await _serviceProvider.GetRequiredService<GetVersionDetailsForMultipleSCH>().Handle(repositoryFullAddress, modules, cancellationToken);
        }

        public async Task<List<InstalledModuleSearchResultDTO>> GetDependenciesSafeToUninstall(List<string> applicationIds, List<string> moduleIds, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetDependenciesSafeToUninstallSCH>().Handle(applicationIds, moduleIds, cancellationToken);
        }

        public async Task<List<string>> GetApplicationsUsingModules(List<ModuleIdentifierDTO> modules, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<GetApplicationsUsingModulesSCH>().Handle(modules, cancellationToken);
        }

        public async Task<List<UpdatePackagesApplicationResultDto>> UpdatePackages(string preferredRepository, bool forceReinstallCache, List<UpdatePackagesApplicationDto> applications, CancellationToken cancellationToken = default)
        {
            // The cancellation token defaults to none. When a caller supplies one, it is handed to
            // the handler, so cancellation takes effect only where the handler observes it.
            return await _serviceProvider.GetRequiredService<UpdatePackagesSCH>().Handle(preferredRepository, forceReinstallCache, applications, cancellationToken);
        }
    }
}
