/*
 * Prepares and runs a software factory session driven by a host over a messaging client. The
 * constructor can first ask the host to let a debugger attach. It then fetches the execution
 * context, checks the license and publishes a FactoryContext. Each CreateSoftwareFactoryTask call
 * announces a task start and builds a SoftwareFactoryExecutionTask. The first call restores
 * modules and loads their assemblies into a ManifestLoader that is kept for reuse, and later calls
 * reuse it as a hot restart. ModuleConfigManager is set during initialization and is read by
 * ConfigureSoftwareFactory, so initialization must come before configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Common;
using Mimedor.SoftwareFactory.Configuration;
using Mimedor.SoftwareFactory.Modules;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory
{
    public class SoftwareFactoryExecutionEnvironment<TChangeManager> : IDisposable
        where TChangeManager : Engine.ChangeManagement.IChangeManager
    {
        /// <summary>
        /// Stays null if the host request or context creation in the constructor throws.
        /// </summary>
        private readonly ExecutionContext _executionContext;
        private readonly IMessagingClient _host;
        /// <summary>
        /// Null until the first CreateSoftwareFactoryTask call, and that null state is what selects
        /// a cold start over a hot restart.
        /// </summary>
        private ManifestLoader _manifestLoader;

        public SoftwareFactoryExecutionEnvironment(IMessagingClient host, ITracing tracing, bool attachDebugger, bool isCli)
        {
            _host = host;

            // SendAndWait blocks until the host acknowledges, so startup pauses while the user
            // attaches. No prompt is sent when a debugger is already attached.
            if (attachDebugger && !System.Diagnostics.Debugger.IsAttached)
            {
                _host.SendAndWait<AcknowledgePromptAttachDebugger>(PromptAttachDebuggerMessage.Create(
                    System.Diagnostics.Process.GetCurrentProcess().ProcessName,
                    System.Diagnostics.Process.GetCurrentProcess().Id));
            }

            Log.SetTracing(tracing);

            try
            {
                // Every later step depends on this reply: task id, application id, solution file,
                // access token and client version.
                var sfInfo = _host.SendAndWait<ExecutionContextResponse>(new ExecutionContextRequest());
                _executionContext = ExecutionContext.Create<TChangeManager>(sfInfo.TaskId, sfInfo.ApplicationId, sfInfo.IslnFile, false, sfInfo.AccessToken, sfInfo.ClientVersion);

                ClientVersion.SetVersion(sfInfo.ClientVersion);
                // The global file system is replaced only if it is not already a
                // CachingFileSystem, so an existing caching instance is kept.
                if (FileSystem.Instance is not CachingFileSystem)
                {
                    FileSystem.Instance = new CachingFileSystem();
                }

                // This runs after the context is created because the license details come from it.
                // The exception is caught by the handler below like any other setup failure.
                if (!_executionContext.LicenseDetails.HasPermission("canRunSoftwareFactory"))
                {
                    throw new ExpectedException("Running of the Software Factory is not available for the currently logged in account, please upgrade the account license or login with a different account and try again.");
                }

                var mimedorSolution = SolutionPersistable.Load(sfInfo.IslnFile);
                // This is the last step of the try block, so the context is published only when
                // every earlier step succeeded.
                FactoryContext.Set(new FactoryContext(
                    _host,
                    mimedorSolution.GetApplicationPath(sfInfo.ApplicationId),
                    sfInfo.IslnFile,
                    _executionContext.LicenseDetails.UserDisplayName,
                    _executionContext.LicenseDetails.UserAccountName,
                    _executionContext.LicenseDetails,
                    null,
                    isCli));
            }
            catch (Exception ex)
            {
                Log.Failure("Failed to set up execution environment:");
                Log.Failure(ex);
                // This reports a failed completion without throwing; the caller finds
                // FactoryContext.Instance unset and starts no run.
                _host.Send(new FactoryExecutionCompletedMessage
                {
                    IsSuccessful = false
                });
            }
        }

        /// <summary>
        /// Each listed attribute type is only resolved and logged with the module file it came
        /// from.
        /// </summary>
        private static void LoadDiagnosticTypes()
        {
            foreach (var type in new[]
            {
                typeof(System.CodeDom.Compiler.GeneratedCodeAttribute),
                typeof(System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute),
                typeof(System.Diagnostics.CodeAnalysis.SuppressMessageAttribute)
            })
            {
                Log.Debug($"Type {type} loaded from {type.Module.FullyQualifiedName}.");
            }
        }

        /// <summary>
        /// Assigned inside InitializeSoftwareFactory and later passed to LoadPlugins.
        /// </summary>
        public ModuleConfigManager ModuleConfigManager { get; private set; }

        public SoftwareFactoryExecutionTask CreateSoftwareFactoryTask()
        {
            // The start message goes out before either branch, so both cold starts and hot
            // restarts announce a task.
            _host.Send(new TaskExecutionStartedMessage());

            if (_manifestLoader == null)
            {
                _manifestLoader = InitializeSoftwareFactory(_executionContext);
                return new SoftwareFactoryExecutionTask(ConfigureSoftwareFactory(_executionContext, _manifestLoader), _host);
            }

            // On a restart the cached ManifestLoader is reused, and only the services are rebuilt
            // inside a tracked task.
            return TaskTracker.StartTask("Hot Restarting Execution 🔥", (task) =>
            {
                task.Log.Info($"Software Factory Execution has been restarted without recreating its host process.\nThis prevents the unnecessary reloading of the Module DLLs and allows the .NET runtime to optimize the execution.\nSubsequent executions may therefore get faster and faster as the runtime optimizes.");
                return new SoftwareFactoryExecutionTask(ConfigureSoftwareFactory(_executionContext, _manifestLoader), _host);
            });
        }

        public ManifestLoader InitializeSoftwareFactory(ExecutionContext executionContext)
        {
            // Caching is enabled for the solution's folder and for the folder of every referenced
            // application, not just the one being run.
            FileSystem.EnableCachingFor(BralaVo.CrossPlatform.IO.Path.GetDirectoryName(executionContext.MimedorSolutionFilePath));
            var mimedorSolution = new SolutionPersistenceManager().Load(executionContext.MimedorSolutionFilePath);

            foreach (var applicationReference in mimedorSolution.ApplicationReferences)
            {
                FileSystem.EnableCachingFor(BralaVo.CrossPlatform.IO.Path.GetDirectoryName(mimedorSolution.GetApplicationPath(applicationReference.Id)));
            }

            var mimedorApplication = mimedorSolution.GetApplication(executionContext.ApplicationId);
            var solutionContext = new StaticSolutionContext(mimedorSolution, mimedorApplication);

            ManifestLoader result = default;

            // The context id is set before StartTask so the tracked tasks belong to this
            // execution's task id.
            TaskTracker.SetContextId(executionContext.TaskId);
            TaskTracker.StartTask($"Initializing Software Factory Execution", (task) =>
            {
                task.Log.Info("Assembling your minions 😉");

                // Only the current application's modules are restored. The lambdas adapt
                // TaskTracker's start methods and discard the extra parameters.
                ModuleManagerHelper.Resolve(solutionContext).RestoreModules(
                    new[] { executionContext.ApplicationId },
                    ClientVersion.Version,
                    (name, action, count, _, _, _) => TaskTracker.StartTask(name, action, count),
                    (name, action, count, _) => TaskTracker.StartSubTask(name, action, count));

                List<PluginConfiguration> pluginConfiguration = null;

                task.StartSubTask("Load diagnostic types", LoadDiagnosticTypes);
                pluginConfiguration = task.StartSubTask("Initializing module configuration manager", () =>
                {
                    ModuleConfigManager = new ModuleConfigManager(solutionContext);
                    return ModuleConfigManager.GetModuleInfo(executionContext.ApplicationId);
                }).Select(x => new PluginConfiguration(
                        packageId: x.Id,
                        packageVersion: x.Version,
                        dllFolderPath: BralaVo.CrossPlatform.IO.Path.Combine(mimedorSolution.ModulesCacheAbsolutePath, $"{x.Id}.{x.Version}", "lib"),
                        dllsToInspect: x.Files
                            .Where(f => f.Inspect)
                            .Select(a => new PluginConfigurationAssembly(
                                dllName: BralaVo.CrossPlatform.IO.Path.GetFileName(a.Src),
                                typeFilters: a.TypeFilters
                            )).ToList()
                    )).ToList();

                // The lambda assigns result through a closure, and the method returns whatever was
                // assigned, or null if nothing was.
                result = new ManifestLoader(pluginConfiguration);
                result.LoadAssemblies(task);
            });

            return result;
        }

        private SoftwareFactoryServicesManager ConfigureSoftwareFactory(ExecutionContext executionContext, ManifestLoader manifestLoader)
        {
            // The solution is loaded again on each call rather than reusing the instance from
            // initialization.
            var mimedorSolution = new SolutionPersistenceManager().Load(executionContext.MimedorSolutionFilePath);
            var mimedorApplication = mimedorSolution.GetApplication(executionContext.ApplicationId);
            var solutionContext = new StaticSolutionContext(mimedorSolution, mimedorApplication);
            // This relies on ModuleConfigManager having been set by InitializeSoftwareFactory.
            var softwareFactoryConfig = SoftwareFactoryServicesManager.LoadPlugins(manifestLoader, ModuleConfigManager, executionContext);

            // The same SolutionConfig instance is registered both as the solution config and as
            // the metadata provider.
            var solutionConfig = new SolutionConfig(solutionContext);
            softwareFactoryConfig.RegisterSolutionConfig(solutionConfig);
            softwareFactoryConfig.RegisterSolutionMetadataProvider(solutionConfig);

            return softwareFactoryConfig;
        }

        public void Dispose()
        {
            // Only the messaging client is disposed. The cached ManifestLoader and the published
            // FactoryContext are left as they are.
            _host.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
