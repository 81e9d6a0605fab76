/*
 * Upgrades each application of a solution to 3.3.0 inside its own task-tracker subtask. Packages
 * are resaved first, then the installed module list is read once and every "Mimedor." module is
 * updated with it. The two named modules go first when they are installed, and the rest follow in
 * their installed order. The public constructor supplies the three collaborators, and ToVersion
 * names the target version.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Agent.Migrations
{
    /// <summary>
    /// Upgrades a solution to 3.3.0: resaves every designer package of each application, then
    /// updates its "Mimedor." modules to 3.3.0.
    /// </summary>
    public class MigrationTo__3__3__0 : IMigration
    {
        /// <summary>
        /// Assigned by the public constructor and read by Run.
        /// </summary>
        private readonly IModuleInstallationManager _moduleInstallationManager;
        private readonly IModulePersistenceManager _modulePersistenceManager;
        private readonly ITaskTracker _taskTracker;

        public SemanticVersion ToVersion { get; } = SemanticVersion.Parse("3.3.0");

        private MigrationTo__3__3__0()
        {
        }

        public MigrationTo__3__3__0(IModuleInstallationManager moduleInstallationManager,
            IModulePersistenceManager modulePersistenceManager, ITaskTracker taskTracker)
        {
            _moduleInstallationManager = moduleInstallationManager;
            _modulePersistenceManager = modulePersistenceManager;
            _taskTracker = taskTracker;
        }

        public SemanticVersion MaxSupportedClientVersion { get; }

        public void Run(SolutionPersistable solution)
        {
            foreach (var application in solution.GetApplications())
            {
                _taskTracker.StartSubTask($"Migrating application: {application.Name}",
                    () =>
                    {
                        // Packages are saved before the module list is read, so every package of
                        // every designer has already been saved again by the time any module
                        // changes.
                        _taskTracker.StartSubTask("Updating packages",
                            () =>
                            {
                                foreach (var designer in application.GetDesigners())
                                {
                                    foreach (var package in designer.GetPackages(false, false))
                                    {
                                        Log.Info($"Updating package: {package.AbsolutePath}");
                                        package.Save();
                                    }
                                }
                            });
                        // The list is read once per application and passed, unchanged by this
                        // code, to every update call below.
                        var installedModules = _modulePersistenceManager.GetInstalledModules(application, false);
                        // SingleOrDefault gives null for an absent id and throws if an id occurs
                        // twice. With only Mimedor.X and Mimedor.OutputTargets.Folders installed,
                        // the order is Folders, then X.
                        var modules = new List<ModuleConfigurationPersistable>
                        {
                            installedModules.SingleOrDefault(x => x.Id.Equals("Mimedor.VisualStudio.Projects")),
                            installedModules.SingleOrDefault(x => x.Id.Equals("Mimedor.OutputTargets.Folders"))
                        };
                        // Nulls are removed, the remaining "Mimedor." modules follow, and Except
                        // stops the first two from being updated again.
                        foreach (var module in modules.Where(x => x != null)
                                     .Concat(installedModules.Where(x => x.Id.StartsWith("Mimedor."))
                                         .Except(modules)))
                        {
                            // Each update runs as its own subtask, targets 3.3.0 with a forced
                            // reinstall, and shows the module's current version in its title.
                            _taskTracker.StartSubTask($"Updating module {module.Id} from {module.Version} to 3.3.0",
                                () =>
                                {
                                    _moduleInstallationManager!.UpdateModuleAndDependencies(
                                        applicationId: application.Id,
                                        moduleId: module.Id,
                                        version: "3.3.0",
                                        settings: new ModuleInstallationSettings(true, true, true, false, true),
                                        forceReinstall: true,
                                        installedModules);
                                });
                        }
                    });
            }
        }
    }
}
