/*
 * Handle looks up the application's name, then runs the real work as a tracked task named after
 * it. Inside the task it reads the installed modules once and builds a request with two maps keyed
 * by module Id. The first map requests each module at the version and installation settings it
 * already has. The second map is the same modules, used as the already-installed registry.
 * UpdateModulesAndDependencies receives the request, an optional minimum-version map and the
 * preferred repository.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers
{
    /// <summary>
    /// Re-resolves every module already installed in one application against its dependencies, as a
    /// single tracked task.
    /// </summary>
    public class InstallAllSCH
    {
        /// <summary>
        /// Provides the application name and the list of installed modules for the application.
        /// </summary>
        private readonly ISolutionContext _solutionContext;
        private readonly IModulePersistenceManager _modulePersistenceManager;
        /// <summary>
        /// Resolves and installs the module set built in Handle.
        /// </summary>
        private readonly IModuleInstallationManager _moduleInstallationManager;
        /// <summary>
        /// Runs the work under a start message and a completion message.
        /// </summary>
        private readonly ITaskTracker _taskTracker;

        public InstallAllSCH(
            ISolutionContext solutionContext,
            IModulePersistenceManager modulePersistenceManager,
            IModuleInstallationManager moduleInstallationManager,
            ITaskTracker taskTracker)
        {
            _solutionContext = solutionContext;
            _modulePersistenceManager = modulePersistenceManager;
            _moduleInstallationManager = moduleInstallationManager;
            _taskTracker = taskTracker;
        }

        /// <summary>
        /// minimumDependencyVersions may be null; it is then passed on as a null map rather than an
        /// empty one. The token is accepted but not used.
        /// </summary>
        public async Task Handle(
            string applicationId,
            string preferredRepository,
            List<ModuleDto> minimumDependencyVersions,
            CancellationToken cancellationToken = default)
        {
            // Looked up before the task starts so the name can appear in both the start and
            // completed messages.
            var applicationName = this._solutionContext.GetApplication(applicationId).Name;

            // The lambda is the task body, so the module read and the update both happen inside
            // the tracked task.
            await _taskTracker.StartTask($"Installing all Modules for application: {applicationName}", async () =>
            {
                // Read inside the task body, so the list reflects the state when the task runs. It
                // feeds both maps below, and ToDictionary throws if two entries share an Id.
                var modules = _solutionContext.GetInstalledModules(applicationId);
                // Each module's installation settings are copied field by field into a new
                // ModuleInstallationSettings. When minimumDependencyVersions is given, it becomes
                // an Id-to-version map, and a duplicate Id in it makes ToDictionary throw.
                await _moduleInstallationManager.UpdateModulesAndDependencies(
                    new ModuleInstallationApplication
                    {
                        ApplicationId = applicationId,
                        Modules = modules.ToDictionary(x => x.Id, x => new ModuleInstallationModule
                        {
                            Id = x.Id,
                            Version = x.Version,
                            Settings = new ModuleInstallationSettings(
                                x.InstallationSettings.EnableFactoryExtensions,
                                x.InstallationSettings.InstallDesigners,
                                x.InstallationSettings.InstallTemplateOutputs,
                                x.InstallationSettings.InstallDesignerMetadata,
                                x.InstallationSettings.InstallApplicationSettings)
                        }),
                        AlreadyInstalledModulesRegistry = modules.ToDictionary(x => x.Id)
                    },
                    minimumDependencyVersions?.ToDictionary(x => x.Id, x => x.Version),
                    false,
                    true,
                    preferredRepository,
                    true);
            }, onCompletionMessage: $"Installed all Modules for application: {applicationName}");
        }
    }
}
