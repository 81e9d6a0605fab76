/*
 * Restores the installed modules of every application in the solution, then merges their
 * user-level setting groups into the settings stored in app data. Progress for both steps is
 * reported through the task tracker. The result reports whether any modules were restored.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.Packaging.Services.Modules;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers;

public class RestoreAllSCH
{
    private readonly ISolutionContext _solutionContext;
    private readonly IModuleRestorer _moduleRestorer;
    private readonly IModuleInstallationManager _moduleInstallationManager;
    private readonly ITaskTracker _taskTracker;

    public RestoreAllSCH(ISolutionContext solutionContext, IModuleRestorer moduleRestorer, IModuleInstallationManager moduleInstallationManager, ITaskTracker taskTracker)  
    {
        _solutionContext = solutionContext;
        _moduleRestorer = moduleRestorer;
        _moduleInstallationManager = moduleInstallationManager;
        _taskTracker = taskTracker;
    }

    public async Task<bool> Handle(string applicationId, CancellationToken cancellationToken = default)
    {
        // The restore covers every application id in the solution and is tagged with the client
        // version. The tracker's task and sub-task starters are passed as callbacks so that the
        // restorer can report its own progress.
        var modulesWereRestored = _moduleRestorer.RestoreModules(_solutionContext.GetApplications().Select(x => x.Id).ToArray(), ClientVersion.Version, _taskTracker.StartTask, _taskTracker.StartSubTask);

        _taskTracker.StartTask("Updating User Settings", () =>
        {
            // Setting groups from all applications are gathered and only the user-settings type is
            // kept. DistinctBy keeps the first group seen for each id, so a group shared by two
            // applications is merged only once.
            var userSettingGroups = _solutionContext.GetApplications()
                .SelectMany(application => _moduleInstallationManager.GetAllApplicationSettings(application))
                .Where(x => x.Type == SettingGroupPersistableType.UserSettings)
                .DistinctBy(x => x.Id);
            // The groups are sorted by title before being added to or updated in the settings
            // loaded from app data.
            UserSettingsPersistable
                .LoadFromAppData()
                .AddOrUpdatedModuleSettings(userSettingGroups.OrderBy(x => x.Title).ToList());
        });

        // The settings step runs even when nothing was restored, and its outcome does not affect
        // the returned value.
        return modulesWereRestored;
    }
}
