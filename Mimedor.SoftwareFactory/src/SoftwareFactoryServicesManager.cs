/*
 * Builds and owns the dependency-injection container for one run of the generator. The constructor
 * loads the solution file and registers the core services, LoadPlugins scans the exported types
 * and registers plugin implementations, and RunAsync resolves the orchestrator and processes the
 * loaded application. The Register methods return the same manager so calls can be chained, and
 * each must run before any service that depends on its instance is resolved. The manager also
 * serves as the container-backed type activator handed to the orchestrator, and Dispose tears down
 * the container along with process-wide serialization and package caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.Compatibility;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.Eventing;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Compatibility;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Agent.Services.Services;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.BralaVo.Packaging.HttpClients;
using Mimedor.Metadata;
using Mimedor.Persistence;
using Mimedor.Plugins;
using Mimedor.Registrations;
using Mimedor.SoftwareFactory.Compatibility;
using Mimedor.SoftwareFactory.Configuration;
using Mimedor.SoftwareFactory.Engine;
using Mimedor.SoftwareFactory.Engine.ChangeManagement;
using Mimedor.SoftwareFactory.Engine.Metadata;
using Mimedor.SoftwareFactory.Engine.Output;
using Mimedor.SoftwareFactory.Engine.Plugins;
using Mimedor.SoftwareFactory.Engine.Runtime;
using Mimedor.SoftwareFactory.Helpers;
using Mimedor.SoftwareFactory.Modules;
using Mimedor.Utils;
using Unity;
using Unity.Lifetime;
using Logging = Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory
{
    public class SoftwareFactoryServicesManager : ITypeActivator, IDisposable
    {
        /// <summary>
        /// Single container for the manager's lifetime; the singleton registrations below live in
        /// it until Dispose.
        /// </summary>
        private readonly IUnityContainer _container = new UnityContainer();
        /// <summary>
        /// Holds every exported type from the manifest loader; it is set during LoadPlugins, passed
        /// to the orchestrator in RunAsync, and stays null until then.
        /// </summary>
        private IEnumerable<Type> _discoveredTypes;

        /// <summary>
        /// Private, so instances come only from LoadPlugins, which also fills the discovered types
        /// and the plugin registrations.
        /// </summary>
        private SoftwareFactoryServicesManager(ExecutionContext executionContext, IReadOnlyDictionary<Assembly, IMimedorModule> assemblyModuleMap)
        {
            // Construction stops here if no tracing has been set on Logging.Log.
            if (Logging.Log.Tracing == null)
            {
                // To ensure that Logging.Log static class is initialized before we proceed.
                throw new Exception();
            }

            // Turned on before any XML is loaded here, and cleared again by ClearCache when this
            // manager is disposed.
            XmlSerializationHelper.EnableCaching();
            // The solution file is read once; the application with the configured id is pulled
            // from it, and both are fixed into a static context shared by every resolved service.
            var persistable = SolutionPersistable.Load(executionContext.MimedorSolutionFilePath);

            var solutionContext = new StaticSolutionContext(persistable, persistable.GetApplication(executionContext.ApplicationId));

            _container.RegisterInstance<ISolutionContext>(solutionContext);
            _container.RegisterInstance<ITypeActivator>(this);
            _container.RegisterInstance<ISoftwareFactoryEventDispatcher>(new Eventing.SoftwareFactoryEventDispatcher());
            // ContainerControlledLifetimeManager makes each of these one shared instance per
            // container, created on first resolve and disposed with the container.
            _container.RegisterType<IMetadataManager, MetadataManager>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IOutputManager, OutputManager>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IOutputFileWatcher, OutputFileWatcher>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IHttpClientService, HttpClientService>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IModuleServerHelper, ModuleServerHelper>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IOutputLog, OutputLog>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IExecutionOutputLog, PreviousExecutionOutputLogAdapter>(new ContainerControlledLifetimeManager());
            _container.RegisterInstance<IMimedorModuleResolver>(new MimedorModuleResolver(assemblyModuleMap), new ContainerControlledLifetimeManager());
            // The caller chooses the change manager implementation through the execution context.
            _container.RegisterType(typeof(IChangeManager), executionContext.ChangeManagerType, new ContainerControlledLifetimeManager());
            // IChanges resolves to the change manager, so with its singleton lifetime both
            // interfaces return the same object.
            _container.RegisterFactory<IChanges>(c => c.Resolve<IChangeManager>());
            // Built lazily because ISolutionConfig is only registered later through
            // RegisterSolutionConfig, so this provider cannot be resolved before that call.
            _container.RegisterFactory<IApplicationConfigurationProvider>(c => new ApplicationConfigurationProvider(executionContext.ApplicationId, c.Resolve<ISolutionConfig>()), new SingletonLifetimeManager());
            _container.RegisterFactory<IUserSettingsProvider>(_ => new UserSettingsProvider(executionContext.LicenseDetails), new SingletonLifetimeManager());
            // No lifetime manager is given, so Unity creates a new loader on every resolve.
            _container.RegisterType<IPersistenceLoader, PersistenceLoader>();
            _container.RegisterType<IXmlFileCache, XmlFileCache>(new ContainerControlledLifetimeManager());
            _container.RegisterType<SoftwareFactoryProcessOrchestrator>(new ContainerControlledLifetimeManager());
            _container.RegisterFactory<IFileSystem>(_ => FileSystem.Instance, new ContainerControlledLifetimeManager());
            _container.RegisterType<IModulePersistenceManager, ModulePersistenceManager>();
            _container.RegisterProcessManager(typeof(InstalledModuleManager));

            // Transient like the loader above; the instance created at the end of the constructor
            // is the one handed to DomainPublisher.
            _container.RegisterType<IDomainEventDispatcher, DynamicDomainEventDispatcher>();

            _container.RegisterType<ISoftwareFactorySdkCompatibilityChecker, SoftwareFactorySdkCompatibilityChecker>();
            _container.RegisterType<IPersistenceSdkCompatibilityChecker, PersistenceSdkCompatibilityChecker>();

            // Resolving here builds the dispatcher from the registrations made above, so this call
            // has to stay after them; the instance is then set on the static DomainPublisher.
            DomainPublisher.Set(_container.Resolve<IDomainEventDispatcher>());
        }

        /// <summary>
        /// Builds the manager, registers the module configuration, then runs two tracked steps in
        /// order. The first materializes the manifest's exported types into an array, so they are
        /// enumerated once and kept for RunAsync. The second registers the categorized plugin
        /// types.
        /// </summary>
        internal static SoftwareFactoryServicesManager LoadPlugins(
            ManifestLoader manifestLoader, ModuleConfigManager moduleConfigManager, ExecutionContext executionContext
            )
        {
            var softwareFactory = new SoftwareFactoryServicesManager(executionContext, manifestLoader.AssemblyModuleMap)
                .RegisterPackageConfigManager(moduleConfigManager);

            // Assigned inside the first task's closure and read by the second, so the two
            // StartTask calls must keep this order.
            PluginTypes pluginTypes = null;
            TaskTracker.StartTask("Loading Modules", () =>
            {
                var allTypes = manifestLoader.GetExportedTypes().ToArray();
                softwareFactory._discoveredTypes = allTypes;
                pluginTypes = CategorizePluginTypes(allTypes);
            });

            TaskTracker.StartTask("Discovering Plugins", () =>
            {
                softwareFactory.RegisterPlugins(pluginTypes);
            });
            return softwareFactory;
        }

        /// <summary>
        /// Registers each plugin under a fresh GUID name, so several implementations of one
        /// interface sit side by side instead of overwriting each other. Metadata providers and
        /// registrations are created anew on each resolve, while each factory extension is held as
        /// one instance.
        /// </summary>
        public SoftwareFactoryServicesManager RegisterPlugins(PluginTypes pluginTypes)
        {
            foreach (var type in pluginTypes.MetadataProviders)
            {
                Logging.Log.Info($"Discovered Metadata Provider : {TypeHelper.GetDescription(type)}");
                _container.RegisterType(typeof(IMetadataProvider), type, Guid.NewGuid().ToString());
            }
            foreach (var type in pluginTypes.TemplateRegistrations)
            {
                Logging.Log.Info($"Discovered Registration : {TypeHelper.GetDescription(type)}");
                _container.RegisterType(typeof(IRegistration), type, Guid.NewGuid().ToString());
            }
            foreach (var type in pluginTypes.FactoryExtensions)
            {
                Logging.Log.Info($"Discovered Factory Extension : {TypeHelper.GetDescription(type)}");
                _container.RegisterType(typeof(IFactoryExtension), type, Guid.NewGuid().ToString(), new ContainerControlledLifetimeManager());
            }
            return this;
        }

        /// <summary>
        /// Sorts types by which plugin interface they can be assigned to. The checks are
        /// independent, so a type implementing both IRegistration and IFactoryExtension lands in
        /// both lists and is registered twice, once per interface.
        /// </summary>
        private static PluginTypes CategorizePluginTypes(IEnumerable<Type> types)
        {
            var pluginTypes = new PluginTypes();
            foreach (var type in types)
            {
                if (typeof(IMetadataProvider).IsAssignableFrom(type))
                {
                    pluginTypes.MetadataProviders.Add(type);
                }
                if (typeof(IRegistration).IsAssignableFrom(type))
                {
                    pluginTypes.TemplateRegistrations.Add(type);
                }
                if (typeof(IFactoryExtension).IsAssignableFrom(type))
                {
                    pluginTypes.FactoryExtensions.Add(type);
                }
            }
            return pluginTypes;
        }

        /// <summary>
        /// Replaces any earlier solution config instance; it is needed before the application
        /// configuration provider is first resolved.
        /// </summary>
        public SoftwareFactoryServicesManager RegisterSolutionConfig(ISolutionConfig solutionConfig)
        {
            _container.RegisterInstance<ISolutionConfig>(solutionConfig);
            return this;
        }
        public SoftwareFactoryServicesManager RegisterSolutionMetadataProvider(ISolutionMetadataProvider solutionMetadataProvider)
        {
            _container.RegisterInstance<ISolutionMetadataProvider>(solutionMetadataProvider);
            return this;
        }
        public SoftwareFactoryServicesManager RegisterPackageConfigManager(ModuleConfigManager moduleConfigManager)
        {
            _container.RegisterInstance(moduleConfigManager);
            return this;
        }
        public SoftwareFactoryServicesManager RegisterMetadataProvider(IMetadataProvider metadataProvider)
        {
            // A random name adds this provider beside the discovered ones instead of replacing
            // them.
            _container.RegisterInstance(Guid.NewGuid().ToString(), metadataProvider);
            return this;
        }

        public async Task RunAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The orchestrator is a container singleton, so Stop later resolves and aborts this
            // same instance.
            var orchestrator = _container.Resolve<SoftwareFactoryProcessOrchestrator>();
            orchestrator.Initialize(this, _discoveredTypes);
            // Only the one application loaded in the constructor is processed, passed as a
            // single-element id array.
            await orchestrator.ProcessAsync(new string[] { _container.Resolve<ISolutionContext>().Application.Id }, cancellationToken);
        }

        public void Stop()
        {
            var orchestrator = _container.Resolve<SoftwareFactoryProcessOrchestrator>();
            orchestrator.Abort();
        }

        /// <summary>
        /// Lets plugin code build types through the container so that their constructor
        /// dependencies are injected.
        /// </summary>
        public object Activate(Type t) => _container.Resolve(t);

        /// <summary>
        /// Throws InvalidCastException when the resolved object is not a T.
        /// </summary>
        public T Activate<T>(Type t) => (T)Activate(t);

        /// <summary>
        /// Disposing the container also disposes its container-controlled singletons; the two
        /// static caches are cleared afterwards because they are process-wide and not owned by the
        /// container.
        /// </summary>
        public void Dispose()
        {
            _container?.Dispose();
            XmlSerializationHelper.ClearCache();

            Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler.PackageLoaderCache.Instance.ClearAllCache();
        }
    }
}
