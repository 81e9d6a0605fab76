/*
 * Prepares a process to run module tasks. The constructor can hold the host until a debugger is
 * attached, then asks the host for the execution context over the messaging client and installs a
 * caching file system and a global FactoryContext. Initialize loads the solution, reports that
 * execution has started, loads module assemblies inside a tracked subtask and returns a processor
 * with solution and application config registered. If setup fails, _executionContext stays null,
 * so Initialize relies on the constructor having succeeded. Dispose also disposes the client.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.Plugins.FactoryExtensions;
using Mimedor.SoftwareFactory;
using Mimedor.SoftwareFactory.Configuration;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.Utils;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;
using Logging = Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory
{
    public class ModuleTasksExecutionEnvironment : IDisposable
    {
        private readonly ModuleTaskExecutionContext _executionContext;
        private readonly IMessagingClient _client;

        public ModuleTasksExecutionEnvironment(IMessagingClient client, ITracing tracing, bool attachDebugger, bool isCli)
        {
            _client = client;
            // Prompts only when asked to and no debugger is attached yet. SendAndWait blocks until
            // the host acknowledges, so setup pauses while someone attaches.
            if (attachDebugger && !Debugger.IsAttached)
            {
                _client.SendAndWait<AcknowledgePromptAttachDebugger>(PromptAttachDebuggerMessage.Create(Process.GetCurrentProcess().ProcessName, Process.GetCurrentProcess().Id));
            }

            // Set before the try block so that the failure logging in the catch goes to the
            // supplied tracing.
            Logging.Log.SetTracing(tracing);
            try
            {
                var executionContextData = client.SendAndWait<ModuleTaskExecutionContextResponse>(new ModuleTaskExecutionContextRequest());
                _executionContext = new ModuleTaskExecutionContext(
                    executionContextData.ApplicationId,
                    executionContextData.IslnFile,
                    executionContextData.ModuleIds,
                    false,
                    executionContextData.AccessToken,
                    executionContextData.ClientVersion
                    );

                // An existing CachingFileSystem is kept, along with whatever it has cached. Any
                // other file system is replaced.
                if (FileSystem.Instance is not CachingFileSystem)
                {
                    FileSystem.Instance = new CachingFileSystem();
                }

                var persistable = SolutionPersistable.Load(executionContextData.IslnFile);
                // The application path is looked up in the loaded solution by ApplicationId.
                FactoryContext.Set(new FactoryContext(client, persistable.GetApplicationPath(executionContextData.ApplicationId), executionContextData.IslnFile, "userDisplayName", "userAccountName", null, executionContextData.ContextId, isCli));
            }
            catch (Exception e)
            {
                Logging.Log.Failure("Failed to set up execution environment:");
                Logging.Log.Failure(e);
                // The failure is reported to the host instead of rethrown, so construction still
                // completes.
                _client.Send(new FactoryExecutionCompletedMessage { IsSuccessful = false });
            }
        }

        /// <summary>
        /// Null until Initialize runs its Loading Modules subtask.
        /// </summary>
        public ModuleConfigManager ModuleConfigManager { get; private set; }

        public ModuleTaskProcessor Initialize(TrackedTask task)
        {
            var solutionManager = new SolutionPersistenceManager();

            var mimedorSolution = solutionManager.Load(_executionContext.MimedorSolutionFilePath);
            var solutionContext = new StaticSolutionContext(mimedorSolution, mimedorSolution.GetApplication(_executionContext.ApplicationId));

            _client.Send(new TaskExecutionStartedMessage());

            // Assigned inside the subtask callback, which must have run before LoadPlugins reads
            // it.
            ManifestLoader manifestLoader = null;

            task.StartSubTask("Loading Modules", subTask =>
            {
                LoadDiagnosticTypes();

                ModuleConfigManager = new ModuleConfigManager(solutionContext);

                // A null ModuleIds keeps every module. Otherwise only the listed ids are kept:
                // modules A, B and C with ModuleIds [B] give one configuration. Each module's
                // directory is <cache>/<Id>.<Version>/lib. Only files marked Inspect are included,
                // named by file name alone.
                var pluginConfigurations = ModuleConfigManager.GetModuleInfo(_executionContext.ApplicationId)
                    .Where(x => _executionContext.ModuleIds == null || _executionContext.ModuleIds.Contains(x.Id))
                    .Select(x => new PluginConfiguration(
                        x.Id,
                        x.Version,
                        Path.Combine(mimedorSolution.ModulesCacheAbsolutePath, $"{x.Id}.{x.Version}", "lib"),
                        x.Files.Where(f => f.Inspect).Select(a => new PluginConfigurationAssembly(Path.GetFileName(a.Src), a.TypeFilters)).ToList())).ToList();

                manifestLoader = new ManifestLoader(pluginConfigurations);

                manifestLoader.LoadAssemblies(subTask);
            });

            var processor = ModuleTaskAgentServicesManager.LoadPlugins(task, manifestLoader, ModuleConfigManager, _executionContext);
            var solutionConfig = new SolutionConfig(solutionContext);
            processor.RegisterSolutionConfig(solutionConfig);
            processor.RegisterSolutionMetadataProvider(solutionConfig);
            processor.RegisterApplicationConfig(solutionConfig.GetApplicationConfig(_executionContext.ApplicationId));

            // All registrations must precede CreateProcessor.
            return processor.CreateProcessor();
        }

        public void Dispose()
        {
            // The client given to the constructor is owned and disposed here.
            _client.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Touches three attribute types so their assemblies are loaded, and logs where each was
        /// loaded from.
        /// </summary>
        private static void LoadDiagnosticTypes()
        {
            var types = new[]
            {
                typeof(GeneratedCodeAttribute),
                typeof(ExcludeFromCodeCoverageAttribute),
                typeof(SuppressMessageAttribute),
            };
            foreach (var type in types)
            {
                Logging.Log.Debug($"Type {type} loaded from {type.Module.FullyQualifiedName}.");
            }
        }
    }
}
