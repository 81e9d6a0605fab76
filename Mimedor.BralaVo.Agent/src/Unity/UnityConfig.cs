/*
 * Builds the agent's one shared Unity container on first request and fills it in four passes.
 * Convention scanning runs first and maps every class in loaded assemblies whose names start with
 * "Mimedor" onto its matching interface. Domain publishing, the explicit service bindings and the
 * custom registrations follow. Because Unity keeps the last registration for a type and name, the
 * later passes override convention mappings for the same interfaces, so the call order in
 * RegisterTypes matters.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Mimedor.BralaVo.Agent.EventHandlers;
using Mimedor.BralaVo.Agent.EventPublishing;
using Mimedor.BralaVo.Agent.FastSearch;
using Mimedor.BralaVo.Agent.FileWatching;
using Mimedor.BralaVo.Agent.Implementation.AssetRepositoryServiceHandlers;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Migrations;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Agent.Services.Services;
using Mimedor.BralaVo.Agent.Utils;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.HttpClients;
using Unity;
using Unity.Lifetime;
using Unity.RegistrationByConvention;
using FileSystem = Mimedor.BralaVo.Agent.Persistence.FileSystem;

namespace Mimedor.BralaVo.Agent.Unity;

public class UnityConfig
{
    /// <summary>
    /// Lazy builds and configures the container once, on the first GetConfiguredContainer call; in
    /// the default Lazy mode, concurrent first callers wait for that single build.
    /// </summary>
    private static readonly Lazy<IUnityContainer> Container = new(() =>
    {
        var container = new UnityContainer();
        RegisterTypes(container);

        return container;
    });

    /// <summary>
    /// Holds only assemblies that are already loaded when the static constructor runs and whose
    /// simple name exactly equals one of the listed names.
    /// </summary>
    private static readonly IReadOnlyCollection<Assembly> ApplicationAssemblies;

    static UnityConfig()
    {
        var applicationAssemblyNames = new[]
        {
            "Mimedor.BralaVo.Agent",
            "Mimedor.BralaVo.Electron",
            "Mimedor.BralaVo.Packaging",
            "Mimedor.BralaVo.Packaging.Application.Contracts"
        };
        ApplicationAssemblies = AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => applicationAssemblyNames.Contains(assembly.GetName().Name))
            .ToArray();
    }

    public static IUnityContainer GetConfiguredContainer()
    {
        return Container.Value;
    }

    private static void RegisterTypes(IUnityContainer container)
    {
        LoadConventions(container);
        // Runs after convention scanning so that the dispatcher's dependencies are registered by
        // the time SetupDomainPublishing resolves it.
        container.SetupDomainPublishing();

        LoadGeneratedRegistrations(container);
        LoadCustom(container);
    }

    private static void LoadCustom(IUnityContainer container)
    {
        container.RegisterType<ISolutionPersistenceManager, SolutionPersistenceManager>(new ContainerControlledLifetimeManager());

        // Each process manager is registered as transient and exposed under its event-handler and
        // request-response interfaces.
        container.RegisterProcessManager(typeof(IpcEventHandler));
        container.RegisterProcessManager(typeof(InstalledModuleManager));
        container.RegisterProcessManager(typeof(OutputCacheManager));

        container.RegisterType<IpcBridgingEventAggregator>(new ContainerControlledLifetimeManager());
        container.RegisterType<IEventAggregator, IpcBridgingEventAggregator>();

        container.RegisterType<ITaskTracker, TaskTracker>();
        container.RegisterType<IUserAccessManager, UserAccessManager>();
        container.RegisterType<IModuleInstallationLogger, ModuleInstallationLogger>();

        container.RegisterType<IEventPublishingFileWatcher, EventPublishingFileWatcher>(new ContainerControlledLifetimeManager());
        container.RegisterType<IAssetRepositoryFileWatcher, AssetRepositoryFileWatcher>(new ContainerControlledLifetimeManager());
        container.RegisterType<IFastSearchService, FastSearchService>(new ContainerControlledLifetimeManager());
        // The factory reads ServerAddress from the ApplicationSettings resolved at that moment and
        // passes it, with the HTTP client service and the module server helper, to the proxy.
        container.RegisterFactory<IModulesService>(c => new ModulesServiceHttpClientProxy(c.Resolve<ApplicationSettings>().ServerAddress, c.Resolve<IHttpClientService>(), c.Resolve<IModuleServerHelper>()));

        // This replaces the singleton dispatcher registration made by SetupDomainPublishing, since
        // no lifetime manager is passed; DomainPublisher is then handed an instance resolved under
        // this registration.
        container.RegisterType<IDomainEventDispatcher, DynamicDomainEventDispatcher>();
        container.RegisterType<IHttpClientService, HttpClientService>(new ContainerControlledLifetimeManager());
        container.RegisterType<IModuleServerHelper, ModuleServerHelper>(new ContainerControlledLifetimeManager());
        container.RegisterType<IAnalyticsService, AnalyticsManagerWebApiClientProxy>();
        container.RegisterType<Mimedor.BralaVo.Packaging.Application.Contracts.IDocumentationService, DocumentationServiceHttpClientProxy>();

        // Container-controlled lifetime means the factory runs once and every resolve of
        // IFileSystem returns the same FileSystem.Instance.
        container.RegisterFactory<Mimedor.Engine.IFileSystem>(_ => FileSystem.Instance, new ContainerControlledLifetimeManager());
        // Set a second time, after every registration, so DomainPublisher holds a dispatcher built
        // from the final registrations.
        DomainPublisher.Set(container.Resolve<IDomainEventDispatcher>());
    }

    private static void LoadConventions(IUnityContainer container)
    {
        ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, "App.config") }, ConfigurationUserLevel.None);
        // Loading this assembly explicitly makes sure it is in the AppDomain before the "Mimedor"
        // name filter below runs.
        AppDomain.CurrentDomain.Load(typeof(Config).Assembly.FullName);

        // Prefix match on the assembly full name; only assemblies already in the AppDomain are
        // scanned, which is why the explicit load above is needed.
        var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName.StartsWith("Mimedor")).ToArray();

        container.RegisterTypes(
            AllClasses.FromAssemblies(assemblies),
            WithMappings.FromMatchingInterface,
            WithName.Default,
            WithLifetime.PerResolve);

        //************ Registering Everything From Conventions above^ ************
        var config = new MapperConfiguration(x =>
        {
            // The four profiles are combined into one configuration, and the mapper built from it
            // is registered as a single instance shared by all resolves.
            x.AddProfile<CustomMappings>();
            x.AddProfile<CommonOutboundMappingProfile>();
            x.AddProfile<SettingsOutboundMappingProfile>();
            x.AddProfile<InboundMappingProfile>();
        });
        container.RegisterInstance(config.CreateMapper());
        container.RegisterType<ISolutionContext, SolutionContext>();
        // Registered under a name so it can sit beside other IHttpProxyInterceptor registrations;
        // Unity's ResolveAll returns named registrations.
        container.RegisterType<IHttpProxyInterceptor, TokenHttpProxyInterceptor>("TokenHttpProxyInterceptor");

        // Scans only the assembly that declares IMigration. Each concrete, non-abstract class
        // implementing it is registered under its full type name, so all migrations coexist and
        // can be resolved together.
        foreach (var migrationType in typeof(IMigration).Assembly.GetTypes()
                     .Where(x => typeof(IMigration).IsAssignableFrom(x) && x.IsClass && !x.IsAbstract))
        {
            container.RegisterType(typeof(IMigration), migrationType, migrationType.FullName);
        }
    }

    private static void LoadGeneratedRegistrations(IUnityContainer container)
    {
        // Explicit bindings for the agent service interfaces; because they run after the
        // convention pass, they take precedence over any matching convention mapping.
        container.RegisterType<IApplicationService, Mimedor.BralaVo.Agent.Implementation.ApplicationService>();
        container.RegisterType<IAssetRepositoryService, Mimedor.BralaVo.Agent.Implementation.AssetRepositoryService>();
        container.RegisterType<ICommonLookupService, Mimedor.BralaVo.Agent.Implementation.CommonLookupService>();
        container.RegisterType<IDocumentationService, Mimedor.BralaVo.Agent.Implementation.DocumentationService>();
        container.RegisterType<IFileWatcherService, Mimedor.BralaVo.Agent.Implementation.FileWatcherService>();
        container.RegisterType<IIdeIntegrationService, Mimedor.BralaVo.Agent.Implementation.IdeIntegrationService>();
        container.RegisterType<ILocalApplicationTemplateService, Mimedor.BralaVo.Agent.Implementation.LocalApplicationTemplateService>();
        container.RegisterType<ILocalPackageManagerService, Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerService>();
        container.RegisterType<ILocalSamplesService, Mimedor.BralaVo.Agent.Implementation.LocalSamplesService>();
        container.RegisterType<IModelerManagementService, Mimedor.BralaVo.Agent.Implementation.ModelerManagementService>();
        container.RegisterType<IModuleConfigurationService, Mimedor.BralaVo.Agent.Implementation.ModuleConfigurationService>();
        container.RegisterType<IModuleTaskService, Mimedor.BralaVo.Agent.Implementation.ModuleTaskService>();
        container.RegisterType<ISearchMetadataService, Mimedor.BralaVo.Agent.Implementation.SearchMetadataService>();
        container.RegisterType<ISoftwareFactoryService, Mimedor.BralaVo.Agent.Implementation.SoftwareFactoryService>();
        container.RegisterType<ISolutionService, Mimedor.BralaVo.Agent.Implementation.SolutionService>();
        container.RegisterType<ISystemSuggestionsService, Mimedor.BralaVo.Agent.Implementation.SystemSuggestionsService>();
        container.RegisterType<ITokenService, Mimedor.BralaVo.Agent.Implementation.TokenService>();
        container.RegisterType<IUserAccessService, Mimedor.BralaVo.Agent.Implementation.UserAccessService>();
        container.RegisterType<IUserSettingsService, Mimedor.BralaVo.Agent.Implementation.UserSettingsService>();
        // Unity supplies the container itself for the IUnityContainer parameter of the
        // UnityServiceProvider constructor.
        container.RegisterType<IServiceProvider, UnityServiceProvider>();
    }
}
