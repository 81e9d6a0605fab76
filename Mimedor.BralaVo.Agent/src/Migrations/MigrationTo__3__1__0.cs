/*
 * Runs the 3.1.0 upgrade one application at a time. Each application gets a task-tracker subtask,
 * with nested subtasks for the log move, the package resave and each module update, so progress is
 * reported step by step. Within an application the order is fixed: the output log is rewritten
 * first, packages are saved next, and only then is the installed module list read. That one list
 * is passed to every module update for the application. The collaborators come from the public
 * constructor, and ToVersion names the target version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.Utils.Logging;
using File = System.IO.File;

namespace Mimedor.BralaVo.Agent.Migrations
{
    /// <summary>
    /// Upgrades a solution to 3.1.0: per application, moves the output log and rewrites its paths,
    /// resaves every designer package, then updates the installed "Mimedor." modules to 3.1.0.
    /// </summary>
    public class MigrationTo__3__1__0 : IMigration
    {
        /// <summary>
        /// Assigned by the public constructor and read by Run.
        /// </summary>
        private readonly IModuleInstallationManager _moduleInstallationManager;
        private readonly IModulePersistenceManager _modulePersistenceManager;
        private readonly ITaskTracker _taskTracker;

        public SemanticVersion ToVersion { get; } = SemanticVersion.Parse("3.1.0");

        private MigrationTo__3__1__0()
        {
        }

        public MigrationTo__3__1__0(IModuleInstallationManager moduleInstallationManager,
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
                        _taskTracker.StartSubTask("Migrating Application Output Logs",
                            () =>
                            {
                                // The old log sits under the solution's "Mimedor.Output" folder and
                                // is named by application id, so each application has at most one.
                                var file = Path.Combine(solution.DirectoryPath, "Mimedor.Output", $"{application.Id}.xml");
                                // A missing log only produces a warning, and the application's
                                // packages and modules are still migrated.
                                if (File.Exists(file))
                                {
                                    var document = XDocument.Load(file);

                                    // Each FileLog entry under the outputLog root has its path
                                    // rewritten in place before the document is saved to its new
                                    // location.
                                    var fileNodes = document.XPathSelectElements("outputLog/FileLogs/FileLog");
                                    foreach (var fileNode in fileNodes)
                                    {
                                        var pathNode = fileNode.Element("SolutionRelativeFilePath");
                                        // The stored path is relative to the solution, so it is
                                        // joined to the solution directory, made relative to the
                                        // application directory, and the element is renamed to
                                        // match; for example, solution /s, stored App/gen/a.cs and
                                        // application /s/App give gen/a.cs.
                                        var absoluteFile = Path.Combine(solution.DirectoryPath, pathNode.Value);
                                        pathNode.SetValue(Path.GetRelativePath(application.DirectoryPath, absoluteFile));
                                        pathNode.Name = "ApplicationRelativeFilePath";

                                    }

                                    // The new log sits in the application directory and is named
                                    // after the application file without its extension, so an
                                    // application file Shop.app yields Shop.output.log.
                                    var savePath = Path.Combine(application.DirectoryPath,
                                        $"{Path.GetFileNameWithoutExtension(application.AbsolutePath)}.output.log");

                                    // UTF8Encoding(false) writes no byte-order mark, and the using
                                    // block closes the file before the old log is deleted.
                                    using (var writer = new XmlTextWriter(savePath, new System.Text.UTF8Encoding(false)))
                                    {
                                        writer.Formatting = Formatting.Indented;
                                        document.Save(writer);
                                    }
                                    // Deletion comes after the save, so if writing the new log
                                    // throws, the old log stays where it was.
                                    File.Delete(file);
                                    Log.Info($"Output log moved: {savePath}");
                                }
                                else
                                {
                                    Log.Warning($"Output log could not be found for application: {application.Name}");

                                }
                            });

                        _taskTracker.StartSubTask("Updating packages",
                            () =>
                            {
                                // Each package of each designer is saved again, and nothing in
                                // this method changes a package before the save.
                                foreach (var designer in application.GetDesigners())
                                {
                                    foreach (var package in designer.GetPackages(false, false))
                                    {
                                        Log.Info($"Updating package: {package.AbsolutePath}");
                                        package.Save();
                                    }
                                }
                            });
                        var installedModules = _modulePersistenceManager.GetInstalledModules(application, false);
                        // SingleOrDefault yields null when an id is absent and throws if the id
                        // appears more than once. For installed ids Mimedor.A,
                        // Mimedor.OutputTargets.Folders and Mimedor.VisualStudio.Projects, the
                        // update order is Projects, Folders, A, and ids without the Mimedor.
                        // prefix are never updated.
                        var modules = new List<ModuleConfigurationPersistable>
                        {
                            installedModules.SingleOrDefault(x => x.Id.Equals("Mimedor.VisualStudio.Projects")),
                            installedModules.SingleOrDefault(x => x.Id.Equals("Mimedor.OutputTargets.Folders"))
                        };
                        // Nulls are dropped, then every other module whose id starts with
                        // "Mimedor." follows; Except keeps the first two from being updated twice.
                        foreach (var module in modules.Where(x => x != null)
                                     .Concat(installedModules.Where(x => x.Id.StartsWith("Mimedor."))
                                         .Except(modules)))
                        {
                            // Each module update is its own subtask and forces a reinstall at
                            // 3.1.0, passing the list that was read before the loop.
                            _taskTracker.StartSubTask($"Updating module {module.Id} from {module.Version} to 3.1.0",
                                () =>
                                {
                                    _moduleInstallationManager!.UpdateModuleAndDependencies(
                                        applicationId: application.Id,
                                        moduleId: module.Id,
                                        version: "3.1.0",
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
