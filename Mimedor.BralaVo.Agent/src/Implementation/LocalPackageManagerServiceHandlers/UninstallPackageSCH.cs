/*
 * Uninstalls modules from one application one at a time, in the order the installation manager
 * returns for the requested ids. A static semaphore serializes calls, and the file watcher is
 * disabled for the duration; both are restored in finally. Each module runs as a tracked sub-task,
 * and the modules each step reports are appended to one list in the order received, without
 * de-duplication.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.FileWatching;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers;

public class UninstallPackageSCH
{
    private readonly IModuleInstallationManager _moduleInstallationManager;
    private readonly ITaskTracker _taskTracker;
    private readonly ISolutionContext _solutionContext;
    private readonly IEventPublishingFileWatcher _fileWatcher;

    /// <summary>
    /// Static, so it is shared by every instance of this handler and admits one uninstall at a
    /// time; it is a separate object from the semaphores in the update handlers.
    /// </summary>
    private static readonly SemaphoreSlim SemaphoreSlim = new(1, 1);

    public UninstallPackageSCH(IModuleInstallationManager moduleInstallationManager, ITaskTracker taskTracker, ISolutionContext solutionContext, IEventPublishingFileWatcher fileWatcher)
    {
        _moduleInstallationManager = moduleInstallationManager;
        _taskTracker = taskTracker;
        _solutionContext = solutionContext;
        _fileWatcher = fileWatcher;
    }

    public async Task<List<ModuleIdentifierDTO>> Handle(string applicationId, ModuleUninstallDTO details, CancellationToken cancellationToken = default)
    {
        // Cancellation while waiting throws before the try, so Release is not reached for a slot
        // that was never taken.
        await SemaphoreSlim.WaitAsync(cancellationToken);
        _fileWatcher.Disable();
        try
        {
            var application = _solutionContext.GetApplication(applicationId);
            var allUninstalledModules = new List<ModuleIdentifierDTO>();
            var orderToUninstall = _moduleInstallationManager.GetUninstallOrder(application, details.ModuleIds);

            foreach (var moduleId in orderToUninstall)
            {
                var result = await _taskTracker.StartSubTaskAsync(name: $"Uninstalling {moduleId} from {application.Name}",
                    func: async () =>
                    {
                        var uninstalledModules = await _moduleInstallationManager.UninstallModule(applicationId, moduleId, details.RemoveDependencies, details.ForceUninstall);
                        return uninstalledModules.Select(x => ModuleIdentifierDTO.Create(x.Id, x.Version)).ToList();
                    },
                    onCompletionMessage: () => $"Uninstalled {moduleId} from {application.Name}");

                allUninstalledModules.AddRange(result);
            }

            return allUninstalledModules;
        }
        finally
        {
            _fileWatcher.Enable();
            SemaphoreSlim.Release();
        }
    }
}
