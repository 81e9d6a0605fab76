/*
 * Builds a per-run Unity dependency container for module task agents and serves as the type
 * activator that resolves types through it. The private constructor loads the solution file,
 * registers core services and sets the domain event publisher; LoadPlugins then adds the module
 * config manager and registers every exported plugin type found by the manifest loader. Callers
 * add further instances through the fluent Register methods and finally call CreateProcessor,
 * which resolves the ModuleTaskProcessor. Because most registrations are factories or types, each
 * dependency is built on first resolve, so registration order matters less than what has been
 * registered by then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mimedor.Compatibility;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.Eventing;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Services.Services;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.BralaVo.Packaging.HttpClients;
using Mimedor.BralaVo.Packaging.Services.MetadataInstallation;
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
using Mimedor.SoftwareFactory.Eventing;
using Mimedor.SoftwareFactory.Helpers;
using Mimedor.SoftwareFactory.Modules;
using Mimedor.SoftwareFactory.Engine.Runtime;
using Mimedor.Utils;
using Unity;
using Unity.Lifetime;
using Unity.RegistrationByConvention;
using MetadataManager = Mimedor.SoftwareFactory.Engine.Metadata.MetadataManager;
using IFileSystem = Mimedor.Engine.IFileSystem;
using InstalledModuleManager = Mimedor.BralaVo.Agent.Services.Services.InstalledModuleManager;
using Logging = Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory
{
    class ModuleTaskAgentServicesManager : ITypeActivator
    {
        /// <summary>
        /// One container per manager; every registration below and every Activate call goes through
        /// it.
        /// </summary>
        private readonly IUnityContainer _container = new UnityContainer();

        private ModuleTaskAgentServicesManager(
            ModuleTaskExecutionContext executionContext,
            IReadOnlyDictionary<Assembly, IMimedorModule> assemblyModuleMap)
        {
            // Precondition: tracing logging must be set up before this manager is built, otherwise
            // construction stops with a bare exception.
            if (Logging.Log.Tracing == null)
            {
                throw new Exception();
            }

            XmlSerializationHelper.EnableCaching();
            var solutionPersistable = SolutionPersistable.Load(executionContext.MimedorSolutionFilePath);
            var solutionContext = new StaticSolutionContext(solutionPersistable, solutionPersistable.GetApplication(executionContext.ApplicationId));
            // The solution context is fixed for the lifetime of the container: the solution file
            // is read once here, for the one application named by the execution context.
            _container.RegisterInstance<Mimedor.BralaVo.Agent.Services.Api.ISolutionContext>(solutionContext);
            // Registering itself lets resolved components create further types through this same
            // container via ITypeActivator.
            _container.RegisterInstance(typeof(ITypeActivator), this);

            _container.RegisterInstance<ISoftwareFactoryEventDispatcher>(new SoftwareFactoryEventDispatcher());
            _container.RegisterType<IMetadataManager, MetadataManager>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IOutputManager, OutputManager>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IOutputFileWatcher, OutputFileWatcher>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IHttpClientService, HttpClientService>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IModuleServerHelper, ModuleServerHelper>(new ContainerControlledLifetimeManager());
            _container.RegisterType<ISolutionManager, SolutionManager>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IOutputLog, OutputLog>(new ContainerControlledLifetimeManager());

            _container.RegisterType<IExecutionOutputLog, PreviousExecutionOutputLogAdapter>(new ContainerControlledLifetimeManager());

            _container.RegisterInstance<IMimedorModuleResolver>(new MimedorModuleResolver(assemblyModuleMap), new ContainerControlledLifetimeManager());

            // The factory runs at resolve time, so the IChangeManager registration made further
            // down is in place by then; IChanges therefore yields the same singleton change
            // manager.
            _container.RegisterFactory<IChanges>(c =>
            {
                return c.Resolve<IChangeManager>();
            });

            // Resolving this needs an ISolutionConfig, which the container only gets through
            // RegisterSolutionConfig, so that call must come before anything depends on
            // application configuration.
            _container.RegisterFactory<IApplicationConfigurationProvider>(
                c => new ApplicationConfigurationProvider(
                    applicationId: executionContext.ApplicationId,
                    solutionConfig: c.Resolve<ISolutionConfig>()),
                new SingletonLifetimeManager());

            // The license details can be null when the execution context was given no access
            // token.
            _container.RegisterFactory<IUserSettingsProvider>(
                c => new UserSettingsProvider(executionContext.LicenseDetails),
                new SingletonLifetimeManager());

            // No lifetime manager is given, so a new PersistenceLoader is built on each resolve.
            _container.RegisterType<IPersistenceLoader, PersistenceLoader>();
            _container.RegisterType<IXmlFileCache, XmlFileCache>(new ContainerControlledLifetimeManager());
            _container.RegisterType<ITemplateOutputProvider, TaskTemplateOutputRegistry>(new ContainerControlledLifetimeManager());
            // IOutputRegistry is served by the same singleton as ITemplateOutputProvider rather
            // than a second instance.
            _container.RegisterFactory<IOutputRegistry>(c => c.Resolve<ITemplateOutputProvider>());

            _container.RegisterType<ModuleTaskProcessor>(new ContainerControlledLifetimeManager());

            _container.RegisterType<IChangeManager, InteractiveElectronChangeManager>(new ContainerControlledLifetimeManager());

            _container.RegisterType<IMetadataInstaller, MetadataInstaller>();
            _container.RegisterType<Mimedor.BralaVo.Agent.Services.Api.IModulePersistenceManager, ModulePersistenceManager>();
            DomainUnityExtensions.RegisterProcessManager(_container, typeof(InstalledModuleManager));
            _container.RegisterType<IDomainEventDispatcher, DynamicDomainEventDispatcher>();
            _container.RegisterType<ISoftwareFactorySdkCompatibilityChecker, SoftwareFactorySdkCompatibilityChecker>();
            _container.RegisterType<IPersistenceSdkCompatibilityChecker, Mimedor.BralaVo.Agent.Persistence.Compatibility.PersistenceSdkCompatibilityChecker>();
            _container.RegisterFactory<IFileSystem>(_ => FileSystem.Instance, new ContainerControlledLifetimeManager());
            // Resolved eagerly so the global domain publisher has a dispatcher from the moment the
            // manager exists.
            DomainPublisher.Set(_container.Resolve<IDomainEventDispatcher>());
        }

        internal static ModuleTaskAgentServicesManager LoadPlugins(
            TrackedTask task,
            ManifestLoader manifestLoader,
            ModuleConfigManager moduleConfigManager,
            ModuleTaskExecutionContext executionContext)
        {
            // The constructor already loads the solution, so a bad solution path or application id
            // fails here before any plugin discovery.
            var instance = new ModuleTaskAgentServicesManager(executionContext, manifestLoader.AssemblyModuleMap);

            // Registered before discovery so that plugin types resolved later can depend on the
            // module config manager.
            instance.RegisterPackageConfigManager(moduleConfigManager);

            task.StartSubTask("Discovering Plugins", () =>
            {
                // The exported types are materialised into an array once before categorising.
                var pluginTypes = CategorizePluginTypes(manifestLoader.GetExportedTypes().ToArray());
                instance.RegisterPlugins(pluginTypes);
            });

            return instance;
        }

        private void RegisterPlugins(PluginTypes pluginTypes)
        {
            foreach (var type in pluginTypes.ModuleTasks)
            {
                Logging.Log.Info($"Discovered Module Task: {type.GetDescription()}");
                // A random name per registration keeps several implementations of the same
                // interface side by side instead of each replacing the unnamed default; each still
                // lives as a container singleton.
                _container.RegisterType(typeof(IModuleTask), type, Guid.NewGuid().ToString(), new ContainerControlledLifetimeManager());
            }

            foreach (var type in pluginTypes.ModuleMigrations)
            {
                Logging.Log.Info($"Discovered Module Task: {type.GetDescription()}");
                _container.RegisterType(typeof(IModuleMigration), type, Guid.NewGuid().ToString(), new ContainerControlledLifetimeManager());
            }

            foreach (var type in pluginTypes.ModuleOnInstallMigrations)
            {
                Logging.Log.Info($"Discovered Module Task: {type.GetDescription()}");
                _container.RegisterType(typeof(IModuleOnInstallMigration), type, Guid.NewGuid().ToString(), new ContainerControlledLifetimeManager());
            }

            foreach (var type in pluginTypes.ModuleOnUninstallMigrations)
            {
                Logging.Log.Info($"Discovered Module Task: {type.GetDescription()}");
                _container.RegisterType(typeof(IModuleOnUninstallMigration), type, Guid.NewGuid().ToString(), new ContainerControlledLifetimeManager());
            }
        }

        /// <summary>
        /// The checks are independent, so a type implementing, for example, both IModuleTask and
        /// IModuleMigration is added to both lists and registered twice, once per interface.
        /// </summary>
        private static PluginTypes CategorizePluginTypes(IEnumerable<Type> types)
        {
            var result = new PluginTypes();
            foreach (var type in types)
            {
                if (typeof(IModuleTask).IsAssignableFrom(type))
                {
                    result.ModuleTasks.Add(type);
                }

                if (typeof(IModuleMigration).IsAssignableFrom(type))
                {
                    result.ModuleMigrations.Add(type);
                }

                if (typeof(IModuleOnInstallMigration).IsAssignableFrom(type))
                {
                    result.ModuleOnInstallMigrations.Add(type);
                }

                if (typeof(IModuleOnUninstallMigration).IsAssignableFrom(type))
                {
                    result.ModuleOnUninstallMigrations.Add(type);
                }
            }

            return result;
        }

        public ModuleTaskAgentServicesManager RegisterSolutionConfig(ISolutionConfig solutionConfig)
        {
            _container.RegisterInstance(solutionConfig);
            return this;
        }

        public ModuleTaskAgentServicesManager RegisterSolutionMetadataProvider(ISolutionMetadataProvider solutionMetadataProvider)
        {
            _container.RegisterInstance(solutionMetadataProvider);
            return this;
        }

        public ModuleTaskAgentServicesManager RegisterApplicationConfig(IApplicationConfig applicationConfig)
        {
            _container.RegisterInstance(applicationConfig);
            return this;
        }

        public ModuleTaskAgentServicesManager RegisterPackageConfigManager(ModuleConfigManager moduleConfigManager)
        {
            _container.RegisterInstance(moduleConfigManager);
            return this;
        }

        public ModuleTaskAgentServicesManager RegisterMetadataProvider(IMetadataProvider metadataProvider)
        {
            // A fresh name per call lets any number of metadata providers accumulate instead of
            // the latest one replacing the previous.
            _container.RegisterInstance(Guid.NewGuid().ToString(), metadataProvider);
            return this;
        }

        /// <summary>
        /// Resolving the processor builds its whole dependency graph, so errors from any missing
        /// registration surface here.
        /// </summary>
        public ModuleTaskProcessor CreateProcessor()
        {
            try
            {
                return _container.Resolve<ModuleTaskProcessor>();
            }
            catch (Exception ex)
            {
                Logging.Log.Failure(ex);
                // A bare throw keeps the original stack trace after the failure is logged.
                throw;
            }
        }

        /// <summary>
        /// Resolution goes through the container, so the activated type receives its registered
        /// dependencies.
        /// </summary>
        public object Activate(Type t)
        {
            return _container.Resolve(t);
        }

        public T Activate<T>(Type t)
        {
            return (T)Activate(t);
        }
    }
}
