/*
 * Updates packages across several applications in one call to the installation manager. Each
 * request entry becomes a ModuleInstallationApplication whose requested modules and
 * already-installed registry are both dictionaries keyed by module id. The manager's result, keyed
 * by application id, is mapped back to one DTO per application. A static semaphore serializes
 * calls to this handler, and the file watcher stays disabled until the finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.FileWatching;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers;

public class UpdatePackagesSCH
{
    private readonly ISolutionContext _solutionContext;
    private readonly IModuleInstallationManager _moduleInstallationManager;
    /// <summary>
    /// Static: shared by all instances of this handler, so overlapping batch updates run one after
    /// another.
    /// </summary>
    private static readonly SemaphoreSlim SemaphoreSlim = new(1, 1);
    private readonly IEventPublishingFileWatcher _fileWatcher;

    public UpdatePackagesSCH(ISolutionContext solutionContext, IModuleInstallationManager moduleInstallationManager, IEventPublishingFileWatcher fileWatcher)
    {
        _solutionContext = solutionContext;
        _moduleInstallationManager = moduleInstallationManager;
        _fileWatcher = fileWatcher;
    }
        
    public async Task<List<UpdatePackagesApplicationResultDto>> Handle(string preferredRepository, bool forceReinstallCache, List<UpdatePackagesApplicationDto> applications, CancellationToken cancellationToken = default)
    {
        await SemaphoreSlim.WaitAsync(cancellationToken);
        _fileWatcher.Disable();
        try
        {
            // ToArray builds every entry before the update starts, including the installed-module
            // lookup for each application. ToDictionary throws ArgumentException if two requested
            // packages, or two installed modules, of one application share an id under the key
            // type's default equality. Because this runs inside try, such a failure still
            // re-enables the watcher and releases the semaphore.
            var applicationPackageUpdates = applications.Select(update =>
                new ModuleInstallationApplication
                {
                    ApplicationId = update.ApplicationId,
                    Modules = update.Packages.ToDictionary(
                        keySelector: module => module.Id,
                        elementSelector: module =>
                            new ModuleInstallationModule
                            {
                                Id = module.Id,
                                Version = module.Version,
                                Settings = new ModuleInstallationSettings(
                                    enableFactoryExtensions: module.InstallationSettings.EnableFactoryExtensions,
                                    installDesigners: module.InstallationSettings.InstallDesigners,
                                    installTemplateOutputs: module.InstallationSettings.InstallTemplateOutputs,
                                    installDesignerMetadata: module.InstallationSettings.InstallDesignerMetadata,
                                    installApplicationSettings: module.InstallationSettings.InstallApplicationSettings)
                            }),
                    AlreadyInstalledModulesRegistry = _solutionContext.GetInstalledModules(update.ApplicationId).ToDictionary(
                        keySelector: x => x.Id)
                }).ToArray();

            // Minimum dependency versions are left at their type's default and metadata reinstall
            // is always off here; only the cache reinstall flag and preferred repository come from
            // the caller.
            var updateResult = await _moduleInstallationManager.UpdateModulesAndDependencies(
                applications: applicationPackageUpdates,
                minimumDependencyVersions: default,
                forceReinstallCache: forceReinstallCache,
                forceReinstallMetadata: false,
                preferredRepository: preferredRepository);

            // Output order follows the enumeration of the manager's result, with each Key used as
            // the application id.
            return updateResult.Select(x => new UpdatePackagesApplicationResultDto
            {
                ApplicationId = x.Key,
                Modules = x.Value.Select(y => new ModuleVersionChangedDTO
                {
                    Id = y.Id,
                    FromVersion = y.FromVersion,
                    ToVersion = y.ToVersion,
                }).ToList()
            }).ToList();
        }
        finally
        {
            _fileWatcher.Enable();
            SemaphoreSlim.Release();
        }
    }
}
