/*
 * Installs one package version into an application, with the module installation manager resolving
 * and applying its dependencies, and returns the resulting version changes. A static semaphore
 * lets only one install run at a time across all instances. The file watcher is paused for the
 * duration so that file changes made by the install are not published as events. The work runs as
 * a tracked sub-task whose name and completion message name the package and the target
 * application.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.FileWatching;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossCutting;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers;

public class InstallPackageSCH
{
    /// <summary>
    /// Static, so every handler instance shares one gate with a single slot, and concurrent install
    /// requests queue behind each other.
    /// </summary>
    private static readonly SemaphoreSlim SemaphoreSlim = new(1, 1);
    private readonly IModuleInstallationManager _moduleInstallationManager;
    private readonly ITaskTracker _taskTracker;
    private readonly ISolutionContext _solutionContext;
    private readonly IEventPublishingFileWatcher _fileWatcher;

    public InstallPackageSCH(
        IModuleInstallationManager moduleInstallationManager,
        ITaskTracker taskTracker,
        ISolutionContext solutionContext,
        IEventPublishingFileWatcher fileWatcher)
    {
        _moduleInstallationManager = moduleInstallationManager;
        _taskTracker = taskTracker;
        _solutionContext = solutionContext;
        _fileWatcher = fileWatcher;
    }

    public async Task<List<ModuleVersionChangedDTO>> Handle(
        string applicationId,
        PackageInstallDTO packageFile,
        CancellationToken cancellationToken = default)
    {
        // The wait happens before the try block, so the finally block only releases a slot that
        // this call actually acquired.
        await SemaphoreSlim.WaitAsync();
        _fileWatcher.Disable();
        try
        {
            var application = _solutionContext.GetApplication(applicationId);
            return await _taskTracker.StartSubTaskAsync(
                name: $"Installing {packageFile.PackageId} {packageFile.Version} into {application.Name}",
                func: async () =>
                {
                    // The install is forced even if the module is already present. The
                    // application's current modules and the package's preferred repository are
                    // passed so that dependency resolution can use them.
                    var updates = await _moduleInstallationManager.UpdateModuleAndDependencies(
                        applicationId: applicationId,
                        moduleId: packageFile.PackageId,
                        version: packageFile.Version,
                        settings: new (
                            packageFile.InstallationSettings.EnableFactoryExtensions,
                            packageFile.InstallationSettings.InstallDesigners,
                            packageFile.InstallationSettings.InstallTemplateOutputs,
                            packageFile.InstallationSettings.InstallDesignerMetadata,
                            packageFile.InstallationSettings.InstallApplicationSettings),
                        forceReinstall: true,
                        alreadyInstalledModules: _solutionContext.GetInstalledModules(applicationId),
                        preferredRepository: packageFile.Repository);

                    // Each update becomes a DTO carrying the module id and its from and to
                    // versions.
                    return updates.Select(x => ModuleVersionChangedDTO.Create(x.Id, x.FromVersion, x.ToVersion)).ToList();
                },
                onCompletionMessage: () => $"Installed '{packageFile.PackageId}.{packageFile.Version}' into {application.Name}");

        }
        finally
        {
            // The watcher is re-enabled before the semaphore is released, so the next queued
            // install starts with the watcher in a known state.
            _fileWatcher.Enable();
            SemaphoreSlim.Release();
        }
    }
}
