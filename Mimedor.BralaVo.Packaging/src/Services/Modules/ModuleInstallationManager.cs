/*
 * Installs, updates and uninstalls modules for applications, and keeps the module cache,
 * migrations, designer outputs and module settings in step. UpdateModulesAndDependencies takes a
 * process-wide lock and runs ProcessApplication for each application in name order. Each run
 * resolves dependencies, downloads and caches modules, publishes install or update events, and
 * keeps only changes whose configuration hash differs unless forced. It then configures modules,
 * installs metadata and runs migrations, saving and reloading the application around each
 * migration step. UninstallModule takes the same lock and uses the dependency-graph helpers to
 * block or widen the removal before running uninstall migrations and saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence.Events;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Agent.Services.Events;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.BralaVo.Common.Types;
using Mimedor.BralaVo.CrossPlatform;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.Utils.Logging;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Packaging.Services.Modules
{
    public partial class ModuleInstallationManager : IModuleInstallationManager
    {
        /// <summary>
        /// Static, so one lock with a count of one is shared by every instance; updates, uninstalls
        /// and GetInstalledModule all take it. SemaphoreSlim is not reentrant, so nothing that
        /// already holds it may call another of these methods, or it waits forever.
        /// </summary>
        private static readonly SemaphoreSlim SemaphoreSlim = new(1);

        private readonly IModulePersistenceManager _modulePersistenceManager;
        private readonly ISolutionContext _solutionContext;
        private readonly IModuleRepositoryProvider _moduleRepositoryProvider;
        private readonly IModuleInstallationLogger _logger;
        private readonly IModuleMigrationService _moduleMigrationService;
        private readonly IMetadataInstaller _metadataInstaller;
        private readonly IApplicationTemplateRepositoryProvider _applicationTemplateRepositoryProvider;
        private readonly IAssetRepositoryService _assetRepositoryService;

        /// <summary>
        /// Only stores the collaborators; all work happens in the methods below.
        /// </summary>
        public ModuleInstallationManager(
            IModulePersistenceManager modulePersistenceManager,
            ISolutionContext solutionContext,
            IModuleRepositoryProvider moduleRepositoryProvider,
            IModuleInstallationLogger logger,
            IModuleMigrationService moduleMigrationService,
            IMetadataInstaller metadataInstaller,
            IApplicationTemplateRepositoryProvider applicationTemplateRepositoryProvider,
            IAssetRepositoryService assetRepositoryService)
        {
            _modulePersistenceManager = modulePersistenceManager;
            _solutionContext = solutionContext;
            _moduleRepositoryProvider = moduleRepositoryProvider;
            _logger = logger;
            _moduleMigrationService = moduleMigrationService;
            _metadataInstaller = metadataInstaller;
            _applicationTemplateRepositoryProvider = applicationTemplateRepositoryProvider;
            _assetRepositoryService = assetRepositoryService;
        }

        /// <summary>
        /// Wraps one application in a one-element collection and unwraps the single entry of the
        /// resulting dictionary, so it returns that application's list of version changes.
        /// </summary>
        public async Task<List<ModuleVersionChange>> UpdateModulesAndDependencies(
            ModuleInstallationApplication application,
            IReadOnlyDictionary<string, string> minimumDependencyVersions,
            bool forceReinstallCache,
            bool forceReinstallMetadata,
            string preferredRepository = null,
            bool isForNewApplication = false)
        {
            return (await UpdateModulesAndDependencies(
                    [application],
                    minimumDependencyVersions,
                    forceReinstallCache,
                    forceReinstallMetadata,
                    preferredRepository,
                    isForNewApplication))
                .Single().Value;
        }

        /// <summary>
        /// Processes all applications under one lock and returns their changes keyed by application
        /// id; the collection must not be empty, since First is called on it further down.
        /// </summary>
        public async Task<Dictionary<string, List<ModuleVersionChange>>> UpdateModulesAndDependencies(
            IReadOnlyCollection<ModuleInstallationApplication> applications,
            IReadOnlyDictionary<string, string> minimumDependencyVersions,
            bool forceReinstallCache,
            bool forceReinstallMetadata,
            string preferredRepository = null,
            bool isForNewApplication = false)
        {
            // The whole body, lock included, runs inside the bulk-operation wrapper, so the lock
            // is released before the wrapper returns.
            return await ModuleHelper.TrackBulkModuleOperation(async () =>
            {
                var results = new Dictionary<string, List<ModuleVersionChange>>();

                // One provider serves every application in this call, seeded with the requested
                // module ids of all of them, so a module needed by several applications goes
                // through the same provider instance.
                var fileProvider = new CachingModuleFileProvider(
                    moduleRepositoryProvider: _moduleRepositoryProvider,
                    preferredRepository: preferredRepository,
                    topLevelModuleIds: applications.SelectMany(x => x.Modules.Values.Select(y => y.Id)),
                    solutionContext: _solutionContext,
                    forceReinstall: forceReinstallCache,
                    logger: _logger);

                // Shared across all applications in this call, so a force-reinstall deletes and
                // re-downloads a given id and version at most once per call rather than once per
                // application.
                var alreadyReinstalled = new HashSet<(string Id, string Version)>();

                // Loaded before the lock is taken; duplicate application ids make ToDictionary
                // throw here, before any work starts.
                var applicationsPersistablesById = applications.ToDictionary(x => x.ApplicationId, x => _solutionContext.GetApplication(x.ApplicationId));

                await SemaphoreSlim.WaitAsync();

                try
                {
                    async Task UpdateAllModules()
                    {
                        // Applications run one after another in name order, and the "n of m"
                        // progress text follows that same order.
                        var orderedApplications = applications.OrderBy(x => applicationsPersistablesById[x.ApplicationId].Name).ToArray();

                        for (var index = 0; index < orderedApplications.Length; index++)
                        {
                            var application = orderedApplications[index];
                            var applicationPersistable = applicationsPersistablesById[application.ApplicationId];

                            // Local function so that it can run either directly or as the action
                            // of a tracked task, depending on how many applications there are.
                            async Task UpdateApplicationModules()
                            {
                                var processResults = await ProcessApplication(
                                    install: application,
                                    application: applicationPersistable,
                                    minimumDependencyModuleVersions: minimumDependencyVersions,
                                    forceReinstallCache: forceReinstallCache,
                                    forceReinstallMetadata: forceReinstallMetadata,
                                    fileProvider: fileProvider,
                                    isForNewApplication: isForNewApplication,
                                    alreadyReinstalled: alreadyReinstalled,
                                    preferredRepository: preferredRepository);

                                results.Add(application.ApplicationId, processResults);
                            }
                            
                            // Per-application progress entries appear only when there is more than
                            // one application; a single application is processed without an extra
                            // tracking layer.
                            if (applications.Count > 1)
                            {
                                await _logger.TrackTask(
                                    inProgressMessage: $"Updating modules for {applicationPersistable.Name} ({index + 1} of {orderedApplications.Length})",
                                    onCompletedMessage: $"Modules updated for {applicationPersistable.Name} ({index + 1} of {orderedApplications.Length})",
                                    action: UpdateApplicationModules);
                            }
                            else
                            {
                                await UpdateApplicationModules();
                            }
                        }
                    }

                    var firstAppModule = applications.First().Modules.Values.FirstOrDefault();

                    // Recognises the case of a forced reinstall of exactly one module at one
                    // version in every application, e.g. each application asking only for module X
                    // 2.0.0 with forceReinstallCache set, and wraps the run in one "Reinstalling
                    // module" task with one subtask per application.
                    if (firstAppModule != null && forceReinstallCache &&
                        applications.All(app => app.Modules.Count == 1 &&
                                                app.Modules.Values.First().Id == firstAppModule.Id &&
                                                app.Modules.Values.First().Version == firstAppModule.Version))
                    {
                        await _logger.TrackTask(
                            inProgressMessage: $"Reinstalling module {firstAppModule.Id} {firstAppModule.Version}",
                            onCompletedMessage: $"Reinstalled module {firstAppModule.Id} {firstAppModule.Version}",
                            action: UpdateAllModules,
                            subTaskCount: applications.Count > 1 ? applications.Count : null);
                    }
                    else
                    {
                        await UpdateAllModules();
                    }

                    // Returned while still inside try, so the finally releases the lock after the
                    // dictionary is complete.
                    return results;
                }
                finally
                {
                    // Released in finally so a failure in any application does not leave the
                    // static lock held for later callers.
                    SemaphoreSlim.Release();
                }
            });
        }

        /// <summary>
        /// Runs the full install or update pipeline for one application and returns every version
        /// change recorded, including those later filtered out as unchanged. The application
        /// reference is replaced after each migration step, so later steps always work on the
        /// reloaded object.
        /// </summary>
        private async Task<List<ModuleVersionChange>> ProcessApplication(
            ModuleInstallationApplication install,
            ApplicationPersistable application,
            IReadOnlyDictionary<string, string> minimumDependencyModuleVersions,
            bool forceReinstallCache,
            bool forceReinstallMetadata,
            CachingModuleFileProvider fileProvider,
            bool isForNewApplication,
            HashSet<(string Id, string Version)> alreadyReinstalled,
            string preferredRepository)
        {
            var result = new List<ModuleVersionChange>();

            var alreadyInstalledById = install.AlreadyInstalledModulesRegistry;

            // Already-installed modules become requests for the solver; for a new application they
            // are ignored further down.
            var alreadyInstalled = alreadyInstalledById.Values.Select(ModuleInstallationRequest.CreateForAlreadyInstalled)
                .ToImmutableArray();

            var toInstall = install.Modules.Values.Select(ModuleInstallationRequest.CreateForRequired).ToImmutableArray();

            // A new application has nothing installed that could be downgraded, so this check only
            // runs for existing ones.
            if (!isForNewApplication)
            {
                bool ShouldDowngrade(ModuleInstallationModule installItem)
                {
                    // Example: requested 1.2.0 against installed 1.3.0 gives 1.2.0 < 1.3.0, so the
                    // module is queued as (id, "1.3.0", "1.2.0"); equal or higher versions are not
                    // downgrades.
                    return alreadyInstalledById.TryGetValue(installItem.Id, out var installedModule) &&
                           NuGetVersion.Parse(installItem.Version) < NuGetVersion.Parse(installedModule.Version);
                }

                var modules = install.Modules.Values.Where(ShouldDowngrade)
                        .Select(installItem => (installItem.Id, alreadyInstalledById[installItem.Id].Version, installItem.Version))
                        .ToArray();

                if (modules.Length > 0)
                {
                    // The migration service is given only the application id, so pending in-memory
                    // changes are saved first and the application is reloaded afterwards to pick
                    // up what the migrations changed.
                    application.SaveAllChanges(false);

                    await _logger.TrackTask(
                        inProgressMessage: "Running module downgrade migrations",
                        onCompletedMessage: "Module downgrade migrations completed",
                        action: async () => { await _moduleMigrationService.RunVersionChangeMigrations(application.Id, modules); });

                    application = ApplicationPersistable.Reload(application);
                }
            }

            // This TrackTask overload returns the lambda's value, so dependencySolution holds the
            // solver result synchronously.
            var dependencySolution = _logger.TrackTask(
                inProgressMessage: "Determining required dependencies and downloading modules",
                onCompletedMessage: "Dependency resolution and modules downloads complete",
                action: () =>
                {
                    // Explicitly requested modules are dropped from the minimum-version map so
                    // their requested version wins. Example: {A: 1.0.0, B: 2.1.0} with A requested
                    // becomes {B: 2.1.0}. A null map stays null, and keys compare
                    // case-insensitively.
                    var minimumDependencyVersions = minimumDependencyModuleVersions?
                        .Where(x => !install.Modules.ContainsKey(x.Key))
                        .ToDictionary(x => x.Key, x => NuGetVersion.Parse(x.Value), StringComparer.OrdinalIgnoreCase);

                    // For a new application the solver sees no installed modules, so every module
                    // in the solution is treated as a fresh install.
                    var solution = ModuleDependencySolver.GetSolutionFor(
                        moduleDataProvider: fileProvider,
                        minimumDependencyModuleVersions: minimumDependencyVersions,
                        alreadyInstalled: isForNewApplication ? ImmutableArray<ModuleInstallationRequest>.Empty : alreadyInstalled,
                        required: toInstall);
                    
                    // Writes the solver's report to the log before anything is downloaded.
                    Log.Info(solution.GenerateReport());

                    return solution;
                });

            _logger.TrackTask("Downloading and caching modules", "Downloaded and cached modules", () =>
            {
                // Every module in the solution is handled on its own; a failure in one is caught
                // below, and the loop moves on to the next.
                foreach (var module in dependencySolution.ToInstall)
                {
                    var moduleVersion = module.Version.ToString();
                    var installationSettings = module.Settings;

                    _logger.TrackTask($"Processing {module.Id}", $"Processed {module.Id}", () =>
                    {
                        try
                        {
                            var installedModuleConfig = alreadyInstalledById.GetValueOrDefault(module.Id);

                            var alreadyCached = fileProvider.CacheExists(module.Id, moduleVersion);

                            // Skips the module only when all five conditions hold: no forced
                            // reinstall, an existing application, the module already installed,
                            // the installed version equal to the resolved one, and its cache
                            // present. Example: installed 3.1.0, resolved 3.1.0 and cached gives a
                            // change entry with no configuration and no event.
                            if (!forceReinstallCache &&
                                !isForNewApplication &&
                                installedModuleConfig != null &&
                                NuGetVersion.Parse(installedModuleConfig.Version) == module.Version &&
                                alreadyCached)
                            {
                                // Exactly matching version already installed, so won't touch.
                                result.Add(new ModuleVersionChange(module.Id, installedModuleConfig.Version, moduleVersion, installationSettings, null, null));
                                Log.Info($"Cached module found {module.Id} {module.Version}. Skipping.");
                                return;
                            }

                            // This is used in the situation that we are doing a forceReinstallCache, and maybe the install finds dependencies on a
                            // particular module multiple times. We want the first one to forceReinstall, but subsequent instances to just use the installed version.
                            bool forceReinstallFirstInstall = forceReinstallCache && !alreadyReinstalled.Contains((module.Id, moduleVersion));

                            // A forced reinstall deletes the existing cache only for the first
                            // occurrence of this id and version; later occurrences see it in
                            // alreadyReinstalled and keep the freshly written cache.
                            if (alreadyCached && forceReinstallFirstInstall)
                            {
                                Log.Info("Deleting existing cached module as force reinstall requested.");
                                fileProvider.DeleteModuleCacheIfExists(module.Id, moduleVersion, 1);
                                alreadyCached = false;
                            }

                            if (!alreadyCached)
                            {
                                // A null file skips the write, but the id and version are still
                                // recorded as reinstalled below.
                                var moduleFile = fileProvider.GetFile(module.Id, moduleVersion, null);

                                if (moduleFile != null)
                                {
                                    SaveModule(moduleFile.File, module.Id, moduleFile.Version);
                                }

                                alreadyReinstalled.Add((module.Id, moduleVersion));
                            }

                            // Reads the configuration from the provider, whether it came from the
                            // existing cache or from the write just made.
                            var moduleConfiguration = fileProvider.GetConfiguration(module.Id, moduleVersion, null);

                            // Without a configuration the module gets no event and no change
                            // entry.
                            if (moduleConfiguration == null)
                            {
                                return;
                            }

                            // No previous configuration, or a new application, counts as an
                            // install; otherwise the previous configuration is passed along as an
                            // update.
                            if (isForNewApplication || installedModuleConfig == null)
                            {
                                // The lambda is synchronous, so publishing is blocked on with Wait
                                // before the change is recorded.
                                DomainPublisher.Instance.Publish(ModuleInstalledEvent.Create(application, moduleConfiguration, installationSettings)).Wait();
                            }
                            else
                            {
                                DomainPublisher.Instance.Publish(ModuleUpdatedEvent.Create(application, moduleConfiguration,
                                    installedModuleConfig, installationSettings)).Wait();
                            }

                            // FromVersion is null for fresh installs; this is the only place where
                            // an entry gets a non-null configuration.
                            result.Add(new ModuleVersionChange(module.Id, installedModuleConfig?.Version, moduleVersion, installationSettings,
                                moduleConfiguration, installedModuleConfig));
                        }
                        catch (Exception ex)
                        {
                            // Any failure for this module is turned into a failure event carrying
                            // the full exception text; no change entry is added, and the remaining
                            // modules still run.
                            DomainPublisher.Instance.Publish(ModuleInstallFailedEvent.Create(application.Id, module.Id, moduleVersion, ex.ToString())).Wait();
                        }
                    });
                }
            });

            // Keeps a change when metadata reinstall is forced, when it has no hash (including the
            // skipped entries with no configuration), or when the hash differs from the previous
            // one. Example: an update whose new and previous configuration hashes are equal is
            // dropped here.
            var filteredChanges = result
                .Where(x => forceReinstallMetadata ||
                            x.Configuration?.Hash == null ||
                            x.Configuration?.Hash != x.PreviousVersionConfiguration?.Hash)
                .ToList();

            // Configuration, metadata, template outputs and settings all run only when at least
            // one change survives the filter.
            if (filteredChanges.Count > 0)
            {
                _logger.TrackTask(
                    inProgressMessage: "Configuring modules",
                    onCompletedMessage: "Configured modules",
                    action: () => ConfigureModules(application, filteredChanges));

                // Runs after ConfigureModules, so designer metadata is installed into an already
                // configured application.
                await InstallDesignerMetadata(isForNewApplication, filteredChanges, application);
            }

            if (isForNewApplication)
            {
                // Template settings are applied only when creating a new application, after the
                // module metadata.
                await InstallApplicationTemplateSettings(application, preferredRepository);
            }

            // Now run any "on install" migrations
            var moduleIds = filteredChanges
                .Where(x => x.MustRunOnInstallMigration(isForNewApplication))
                .Select(x => x.Id)
                .ToArray();

            if (moduleIds.Length > 0)
            {
                // Same save, run and reload sequence as for downgrades, so the on-install
                // migrations see current data and later steps see their results.
                application.SaveAllChanges(false);

                await _logger.TrackTask(
                    inProgressMessage: "Running module on-install migrations",
                    onCompletedMessage: "Module on-install migrations completed",
                    action: async () => { await _moduleMigrationService.RunOnInstallMigrations(application.Id, moduleIds); });
                application = ApplicationPersistable.Reload(application);
            }

            // Now run any "version change" migrations
            if (!isForNewApplication)
            {
                // Only existing applications get version-change migrations; the null-forgiving
                // operators rely on MustRunUpgradeMigrations selecting entries with both versions
                // set.
                var modules = filteredChanges
                        .Where(x => x.MustRunUpgradeMigrations())
                        .Select(x => (x.Id, x.FromVersion!, x.ToVersion!))
                        .ToArray();

                if (modules.Length > 0)
                {
                    application.SaveAllChanges(false);

                    await _logger.TrackTask(
                        inProgressMessage: "Running module upgrade migrations",
                        onCompletedMessage: "Module downgrade upgrade completed",
                        action: async () => { await _moduleMigrationService.RunVersionChangeMigrations(application.Id, modules); });
                    application = ApplicationPersistable.Reload(application);
                }
            }

            if (filteredChanges.Count > 0)
            {
                // One final save, and we're done.
                UpdateTemplateOutputs(application, filteredChanges);

                UpdateApplicationSettings(application);

                application.SaveAllChanges(true);
            }

            // Returns the unfiltered list, so callers also see modules that were skipped or had an
            // unchanged hash.
            return result;
        }

        /// <summary>
        /// Installs the "content" folder of each module into the designers, but only for modules
        /// whose settings ask for it and, on an existing application, only for modules with no
        /// previous version. Entries with a null previous version always carry a configuration,
        /// which the null-forgiving operator below relies on.
        /// </summary>
        private async Task InstallDesignerMetadata(bool isForNewApplication, List<ModuleVersionChange> modules, ApplicationPersistable application)
        {
            await _logger.TrackTask("Installing metadata into designers", async () =>
            {
                foreach (var module in modules)
                {
                    if (!(module.InstallationSettings.InstallDesignerMetadata))
                    {
                        continue;
                    }

                    // Updates on an existing application are skipped, so metadata is never
                    // reapplied over a previous version.
                    if (!isForNewApplication && module.FromVersion != null)
                    {
                        continue;
                    }

                    await _metadataInstaller.InstallFromFolder(
                        application: application,
                        folder: Path.Join(module.Configuration!.DirectoryPath, "content"),
                        fieldDictionary: application.GetCreationSettings(_solutionContext.Solution),
                        logInfo: _ => Task.CompletedTask);
                }
            });
        }

        /// <summary>
        /// Installs the archived contents of the application's template; does nothing when the
        /// application has no template.
        /// </summary>
        private async Task InstallApplicationTemplateSettings(ApplicationPersistable application, string preferredRepository)
        {
            if (application.ApplicationTemplate == null)
            {
                return;
            }

            await _logger.TrackTask($"Installing application template settings: {application.ApplicationTemplate.Id}.{application.ApplicationTemplate.Version}", async () =>
            {
                // Progress and errors are published as installation events, so a listener sees
                // messages from inside the archive install as well.
                await DomainPublisher.Instance.Publish(ApplicationInstallationInfoEvent.Create("Fetching application template settings."));

                try
                {
                    var template = GetApplicationTemplate(preferredRepository, application.ApplicationTemplate.Id, application.ApplicationTemplate.Version!);
                    await _metadataInstaller.InstallFromArchive(
                        application: application,
                        zipArchive: template.Contents,
                        fieldDictionary: application.GetCreationSettings(_solutionContext.Solution),
                        logInfo: async message => { await DomainPublisher.Instance.Publish(ApplicationInstallationInfoEvent.Create(message)); });
                }
                catch (Exception ex)
                {
                    // The error is published with its message, or an empty string when there is
                    // none, and then rethrown so the caller's tracked task fails too.
                    await DomainPublisher.Instance.Publish(ApplicationInstallationErrorEvent.Create(ex.Message ?? ""));
                    throw;
                }
            });
        }

        /// <summary>
        /// Builds a one-module request and uses the force flag both for the cache and for the
        /// metadata. Module ids in the installed list must be unique under the default
        /// case-sensitive comparison, or ToDictionary throws.
        /// </summary>
        public async Task<List<ModuleVersionChange>> UpdateModuleAndDependencies(
            string applicationId,
            string moduleId,
            string version,
            ModuleInstallationSettings settings,
            bool forceReinstall,
            List<ModuleConfigurationPersistable> alreadyInstalledModules,
            string preferredRepository = null)
        {
            return await ModuleHelper.TrackBulkModuleOperation(async () => await UpdateModulesAndDependencies(
                    application: new ModuleInstallationApplication
                    {
                        ApplicationId = applicationId,
                        Modules = new Dictionary<string, ModuleInstallationModule>
                        {
                            [moduleId] = new()
                            {
                                Id = moduleId,
                                Version = version,
                                Settings = settings
                            }
                        },
                        AlreadyInstalledModulesRegistry = alreadyInstalledModules.ToDictionary(x => x.Id),
                    },
                    minimumDependencyVersions: null,
                    forceReinstallCache: forceReinstall,
                    forceReinstallMetadata: forceReinstall,
                    preferredRepository: preferredRepository));
        }

        /// <summary>
        /// Removes a module from one application under the shared lock, optionally with
        /// dependencies that nothing else still needs, and returns the identifiers actually
        /// removed.
        /// </summary>
        public async Task<List<ModuleIdentifier>> UninstallModule(string applicationId, string moduleId, bool removeDependencies, bool forceUninstall)
        {
            return await ModuleHelper.TrackBulkModuleOperation(async () =>
            {
                var application = _solutionContext.GetApplication(applicationId);
                await SemaphoreSlim.WaitAsync();

                try
                {
                    return await _logger.TrackTask($"Uninstalling {moduleId} from {application.Name}", $"Uninstalled {moduleId} from {application.Name}", async () =>
                    {
                        var result = new List<ModuleIdentifier>();

                        var moduleToUninstall = _modulePersistenceManager.GetInstalledModule(application, moduleId);

                        // A module that is not installed yields an empty list, not an error.
                        if (moduleToUninstall == null)
                        {
                            return result;
                        }

                        // Safe dependencies are computed even when removeDependencies is false,
                        // where the result is simply not used.
                        var dependenciesSafeToUninstall = GetDependenciesSafeToUninstall(application, [moduleToUninstall.Id]);
                        var modulesThatDependOnItem = GetModulesThatDependOn(application, [moduleToUninstall.Id]);

                        // Unless forced, any installed module that depends on the target, directly
                        // or through others, blocks the uninstall with a message listing each one
                        // as "id version".
                        if (!forceUninstall && modulesThatDependOnItem.Count > 0)
                        {
                            var values = string.Join(", ", modulesThatDependOnItem.Select(x => $"\"{x.Id} {x.Version}\""));
                            throw new Exception($"Cannot uninstall \"{moduleId} {moduleToUninstall.Version}\". Modules {values} depend on it.");
                        }

                        // With removeDependencies the target comes first, followed by its safe
                        // dependencies in the order the helper returns them.
                        var modulesToUninstall = removeDependencies
                            ? [.. Enumerable.Empty<ModuleConfigurationPersistable>().Append(moduleToUninstall), .. dependenciesSafeToUninstall]
                            : new[] { moduleToUninstall };

                        // Modules with no migration info are treated as if they had an uninstall
                        // migration, so the service is still called for them.
                        if (modulesToUninstall.Any(x => x.Migrations == null || x.Migrations.HasOnUninstallMigration))
                        {
                            await _moduleMigrationService.RunOnUninstallMigrations(
                                applicationId: application.Id,
                                moduleIds: modulesToUninstall.Where(x => x.Migrations == null || x.Migrations.HasOnUninstallMigration).Select(x => x.Id).ToArray());
                        }

                        // Reloaded from disk after the migrations, which ran against the
                        // application id, so the removals below start from their results.
                        application = ApplicationPersistable.Load(application.AbsolutePath, true);

                        foreach (var module in modulesToUninstall)
                        {
                            // Only when the application returns a reference is the module's
                            // configuration looked up and cleaned up; ids it did not hold are left
                            // out of the result.
                            var uninstalledReference = application.UninstallModule(module.Id);

                            if (uninstalledReference != null)
                            {
                                var moduleConfig = _solutionContext.GetModuleConfiguration(uninstalledReference, false);
                                
                                if (moduleConfig != null)
                                {
                                    application.UninstallModule(module);
                                    UninstallTemplateOutputs(application, moduleConfig);
                                    // Published only after the template outputs are removed, once
                                    // per removed module that has a configuration.
                                    await DomainPublisher.Instance.Publish(ModuleUninstalledEvent.Create(application, moduleConfig));
                                }

                                result.Add(new ModuleIdentifier(uninstalledReference.ModuleId, uninstalledReference.Version));
                            }
                        }

                        // Settings are rebuilt from the modules that remain, and then everything
                        // is saved once.
                        UpdateApplicationSettings(application);

                        application.SaveAllChanges(true);

                        return result;
                    });
                }
                finally
                {
                    SemaphoreSlim.Release();
                }
            });
        }

        /// <summary>
        /// Tries each asset repository in turn and returns the first template found. With a
        /// preferred address, matching repositories move to the front and the rest keep their
        /// order: [X, Y, Z] with Y preferred becomes [Y, X, Z].
        /// </summary>
        private ApplicationTemplateFile GetApplicationTemplate(string preferredRepository, string applicationTemplateId, string applicationTemplateVersion)
        {
            var repositories = _assetRepositoryService.GetRepositories();

            if (preferredRepository != null)
            {
                repositories = [
                    .. repositories.Where(x => x.Address == preferredRepository),
                    .. repositories.Where(x => x.Address != preferredRepository)
                ];
            }
            
            foreach (var repository in repositories)
            {
                try
                {
                    // The download is blocked on with Result; a failure or a null result from one
                    // repository moves on to the next.
                    var applicationTemplate = _applicationTemplateRepositoryProvider
                        .Resolve(repository.Address)
                        .Download(applicationTemplateId, applicationTemplateVersion).Result;

                    if (applicationTemplate != null)
                    {
                        return applicationTemplate;
                    }
                }
                catch
                {
                    // continue
                }
            }

            // Reached only when no repository returned the template.
            throw new Exception($"Application template could not be found: [{applicationTemplateId}.{applicationTemplateVersion}]");
        }

        /// <summary>
        /// Returns every installed module that depends on any given id, directly or through other
        /// modules, leaving out the given ids themselves. Example: A depends on B and C depends on
        /// A; for [B] the result holds A and C.
        /// </summary>
        public List<ModuleConfigurationPersistable> GetModulesThatDependOn(ApplicationPersistable application, List<string> moduleIds)
        {
            if (application is null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            if (moduleIds is null)
            {
                throw new ArgumentNullException(nameof(moduleIds));
            }

            // treat ids case-insensitively
            var comparer = StringComparer.OrdinalIgnoreCase;

            // installed modules
            var installed = _modulePersistenceManager.GetInstalledModules(application, false) ?? [];
            // Installed ids must be unique ignoring case, or ToDictionary throws.
            var installedById = installed.ToDictionary(m => m.Id, comparer);

            // all seed modules must exist and be non-null/whitespace
            var targetSet = new HashSet<string>(
                moduleIds
                  .Where(id => !string.IsNullOrWhiteSpace(id))
                  .Where(installedById.ContainsKey),
                comparer);

            // fast exit
            if (targetSet.Count == 0)
            {
                // Ids that are blank or not installed are dropped first, so a list of only such
                // ids gives an empty result.
                return [];
            }

            // build reverse adjacency: dependencyId -> modules that depend on it
            var reverseAdj = new Dictionary<string, HashSet<string>>(comparer);
            // Edges point from a dependency to the installed modules that use it; dependency ids
            // that are not installed still get entries but are never reached from a seed.
            foreach (var m in installed)
            {
                foreach (var depId in m.Dependencies.Select(d => d.ModuleId))
                {
                    if (!reverseAdj.TryGetValue(depId, out var set))
                    {
                        set = new HashSet<string>(comparer);
                        reverseAdj[depId] = set;
                    }

                    set.Add(m.Id);
                }
            }

            // BFS/DFS from each seed on the reverse graph to collect "dependents"
            var visited = new HashSet<string>(comparer);
            // Depth-first walk over the reverse edges; visited both collects the result and stops
            // repeats, so cycles end.
            var stack = new Stack<string>(targetSet);

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (reverseAdj.TryGetValue(current, out var dependents))
                {
                    foreach (var dep in dependents)
                    {
                        // don't re-add seeds themselves; include only non-seed dependents
                        if (!targetSet.Contains(dep) && visited.Add(dep))
                        {
                            stack.Push(dep);
                        }
                    }
                }
            }

            // The order of the returned modules follows the hash set, not the graph.
            return visited
                .Where(id => installedById.ContainsKey(id) && !moduleIds.Contains(id))
                .Select(id => installedById[id])
                .ToList();
        }

        /// <summary>
        /// Returns the transitive dependencies of the given modules that would be left with no
        /// users once those modules and the other candidates are gone. Example: X uses L and M, M
        /// uses L, and Y uses M; uninstalling X keeps M for Y, and L for M, so nothing is returned.
        /// Without Y, both L and M are returned.
        /// </summary>
        public List<ModuleConfigurationPersistable> GetDependenciesSafeToUninstall(ApplicationPersistable application, IEnumerable<string> moduleIds)
        {
            if (application is null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            if (moduleIds is null)
            {
                throw new ArgumentNullException(nameof(moduleIds));
            }

            var idEquals = StringComparer.OrdinalIgnoreCase;
            var installed = _modulePersistenceManager.GetInstalledModules(application, false) ?? [];
            var installedById = installed.ToDictionary(m => m.Id, idEquals);

            var uninstallSet = new HashSet<string>(
                moduleIds
                    .Where(id => !string.IsNullOrWhiteSpace(id))
                    .Where(installedById.ContainsKey),
                idEquals);

            if (uninstallSet.Count == 0)
            {
                return [];
            }

            var outgoing = new Dictionary<string, HashSet<string>>(idEquals);
            var dependents = new Dictionary<string, HashSet<string>>(idEquals);

            foreach (var module in installed)
            {
                // Only installed dependencies count, and a module listing itself is ignored, so
                // neither can make a module look needed.
                var deps = new HashSet<string>(
                    module.Dependencies
                        .Select(x => x.ModuleId)
                        .Where(installedById.ContainsKey)
                        .Where(id => !idEquals.Equals(id, module.Id)),
                    idEquals);

                outgoing[module.Id] = deps;

                foreach (var d in deps)
                {
                    if (!dependents.TryGetValue(d, out var set))
                    {
                        dependents[d] = set = new HashSet<string>(idEquals);
                    }

                    set.Add(module.Id);
                }
            }

            var candidates = new HashSet<string>(idEquals);
            var forwardStack = new Stack<string>();

            // Roots are not candidates themselves; the walk starts at their direct dependencies
            // and follows outgoing edges to the full closure.
            foreach (var rootId in uninstallSet)
            {
                if (outgoing.TryGetValue(rootId, out var deps))
                {
                    foreach (var d in deps)
                    {
                        forwardStack.Push(d);
                    }
                }
            }

            while (forwardStack.Count > 0)
            {
                var id = forwardStack.Pop();
                if (!candidates.Add(id))
                {
                    continue;
                }

                if (outgoing.TryGetValue(id, out var nextDependencies))
                {
                    foreach (var d in nextDependencies)
                    {
                        forwardStack.Push(d);
                    }
                }
            }

            if (candidates.Count == 0)
            {
                return [];
            }

            // Everything that could go: the roots plus every candidate.
            var removeSet = new HashSet<string>(uninstallSet, idEquals);
            foreach (var c in candidates)
            {
                removeSet.Add(c);
            }

            var mustKeep = new HashSet<string>(idEquals);

            // A candidate used by any module outside the removal set must stay.
            foreach (var candidateId in candidates)
            {
                if (!dependents.TryGetValue(candidateId, out var depBy))
                {
                    continue;
                }

                if (depBy.Any(dependerId => !removeSet.Contains(dependerId)))
                {
                    mustKeep.Add(candidateId);
                }
            }

            // Whatever a kept module depends on must also stay, so kept status spreads down
            // through the candidates until nothing changes.
            var backStack = new Stack<string>(mustKeep);
            while (backStack.Count > 0)
            {
                var id = backStack.Pop();

                if (!outgoing.TryGetValue(id, out var deps))
                {
                    continue;
                }

                foreach (var dependency in deps)
                {
                    if (candidates.Contains(dependency) && mustKeep.Add(dependency))
                    {
                        backStack.Push(dependency);
                    }
                }
            }

            // Roots are left out even when a cycle made them candidates; the caller already holds
            // them.
            return candidates
                .Where(id => !mustKeep.Contains(id) && !uninstallSet.Contains(id))
                .Select(id => installedById[id])
                .ToList();
        }

        /// <summary>
        /// Orders the given ids so that each module comes before any module in the set that it
        /// depends on, which lets dependents be removed first. Example: A depends on B, both given,
        /// gives [A, B] whichever is visited first. Ids that are blank or not installed are not
        /// returned.
        /// </summary>
        public List<string> GetUninstallOrder(ApplicationPersistable application, IEnumerable<string> moduleIds)
        {
            if (application is null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            if (moduleIds is null)
            {
                throw new ArgumentNullException(nameof(moduleIds));
            }

            // Case-insensitive handling of IDs
            var idEquals = StringComparer.OrdinalIgnoreCase;

            // Unlike the other helpers, ids that are not installed stay in the set here and are
            // only filtered out at the end.
            var uninstallSet = new HashSet<string>(moduleIds.Where(id => !string.IsNullOrWhiteSpace(id)), idEquals);
            if (uninstallSet.Count == 0)
            {
                return [];
            }

            var installed = _modulePersistenceManager.GetInstalledModules(application, false)
                            ?? [];

            var installedById = installed.ToDictionary(m => m.Id, idEquals);

            var outgoing = new Dictionary<string, HashSet<string>>(idEquals);
            var dependents = new Dictionary<string, HashSet<string>>(idEquals);
            var visited = new HashSet<string>(idEquals);

            foreach (var module in installed)
            {
                // Only count dependencies that exist in the solution
                var acceptedDependencies = new HashSet<string>(
                    module.Dependencies
                          .Select(x => x.ModuleId)
                          .Where(installedById.ContainsKey)
                          .Where(id => !idEquals.Equals(id, module.Id)), // defensive: ignore self-dep
                    idEquals);

                outgoing[module.Id] = acceptedDependencies;

                foreach (var dependencyId in acceptedDependencies)
                {
                    if (!dependents.TryGetValue(dependencyId, out var set))
                    {
                        dependents[dependencyId] = set = new HashSet<string>(idEquals);
                    }

                    set.Add(module.Id);
                }
            }

            var sorted = new List<string>();

            // Post-order walk over dependents limited to the set: a module is appended only after
            // all of its dependents in the set, and the visited check ends cycles and repeats.
            void Visit(string moduleId)
            {
                if (!visited.Add(moduleId))
                {
                    return;
                }

                if (dependents.TryGetValue(moduleId, out var deps))
                {
                    foreach (var depId in deps.Where(uninstallSet.Contains))
                    {
                        Visit(depId);
                    }
                }

                sorted.Add(moduleId);
            }
            
            foreach (var id in uninstallSet)
            {
                Visit(id);
            }

            return sorted
                .Where(installedById.ContainsKey)
                .ToList();
        }

        /// <summary>
        /// Waits synchronously on the shared lock, so it blocks the calling thread while an update
        /// or uninstall is running.
        /// </summary>
        public ModuleConfigurationPersistable GetInstalledModule(ApplicationPersistable application, string moduleId)
        {
            SemaphoreSlim.Wait();
            try
            {
                return _modulePersistenceManager.GetInstalledModule(application, moduleId);
            }
            finally
            {
                SemaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Removes this module's template outputs from every designer of the application that
        /// provides output targets.
        /// </summary>
        private static void UninstallTemplateOutputs(
            ApplicationPersistable application,
            ModuleConfigurationPersistable moduleConfiguration)
        {
            foreach (var applicationDesignerModel in application.GetDesigners())
            {
                if (applicationDesignerModel.ProvidesOutputTargets())
                {
                    applicationDesignerModel.RemoveTemplateOutputs(moduleConfiguration);
                }
            }
        }

        /// <summary>
        /// For each output-targeting designer, updates the template outputs of modules that have a
        /// target version and allow template outputs, and removes them for every other module that
        /// has a configuration.
        /// </summary>
        private void UpdateTemplateOutputs(ApplicationPersistable application, IList<ModuleVersionChange> moduleVersionChanges)
        {
            _logger.TrackTask("Updating Template Outputs", () =>
            {
                var actionableModules = moduleVersionChanges.Where(x => x.Configuration != null).ToArray();

                var outputTargetingDesigners = application
                    .GetDesigners()
                    .Where(x => x.ProvidesOutputTargets())
                    .ToArray();

                // Used only for the warning: whether any template of the changed modules names a
                // target role.
                var outputRolesSpecified = actionableModules
                    .SelectMany(x => x.Configuration?.Templates ?? [])
                    .Any(x => !string.IsNullOrWhiteSpace(x.TargetRole));

                // With no output-targeting designer nothing is written; the warning is shown only
                // if some template asked for a role.
                if (outputTargetingDesigners.Length == 0)
                {
                    if (outputRolesSpecified)
                    {
                        Log.Warning(
                            "No output targeting designer has been installed. " +
                            "Please install an output targeting designer (e.g. Mimedor.OutputTargets.Folders, Mimedor.VisualStudio.Project, etc.), and then reinstall this module.");
                    }

                    return;
                }

                foreach (var designer in outputTargetingDesigners)
                {
                    foreach (var moduleVersionChange in actionableModules)
                    {
                        if (moduleVersionChange.ToVersion != null && moduleVersionChange.InstallationSettings.InstallTemplateOutputs)
                        {
                            designer.UpdateTemplateOutputs(moduleVersionChange.Configuration!);
                        }
                        else
                        {
                            designer.RemoveTemplateOutputs(moduleVersionChange.Configuration!);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Builds the setting groups of all installed modules that allow application settings,
        /// sorted by title at both levels. Each value is taken from the application's stored groups
        /// first, then from its creation settings, then from the setting's default. Example: stored
        /// "x", creation "y", default "z" gives "x"; with no stored value it gives "y".
        /// </summary>
        public List<ApplicationModuleSettingsPersistable> GetAllApplicationSettings(ApplicationPersistable application)
        {
            var modules = _modulePersistenceManager.GetInstalledModules(application, true)
                .Where(x => x.InstallationSettings.InstallApplicationSettings)
                .ToList();

            var combinedSettings = new List<ApplicationModuleSettingsPersistable>();

            // DO NOT USE application.GetSettings() HERE, because it contains default values.
            var creationSettingValueById = application.ModuleSettingGroups.SelectMany(x => x.Settings).ToDictionary(x => x.Id, x => x.Value);

            foreach (var module in modules)
            {
                foreach (var settingGroup in module.SettingGroups)
                {
                    var newGroup = new ApplicationModuleSettingsPersistable
                    {
                        Id = settingGroup.Id,
                        Title = settingGroup.Title,
                        Type = settingGroup.Type,
                        Module = module.Id,
                        Icon = new IconModelPersistable
                        {
                            Source = module.IconUrl,
                            Type = IconType.Url
                        },
                    };

                    combinedSettings.Add(newGroup);

                    foreach (var setting in settingGroup.Settings)
                    {
                        // SingleOrDefault throws if the creation settings hold the same key more
                        // than once.
                        var foundCreationSetting = application.CreationSettings.SingleOrDefault(x => x.Key == setting.Id);

                        newGroup.Settings.Add(new ModuleSettingPersistable
                        {
                            Id = setting.Id,
                            Title = setting.Title,
                            Value = creationSettingValueById.TryGetValue(setting.Id, out var value) ? value : foundCreationSetting?.Value ?? setting.DefaultValue,
                            ControlType = setting.ControlType,
                            OrderPriority = setting.OrderPriority,
                            Hint = setting.Hint,
                            IsActiveFunction = setting.IsActiveFunction,
                            IsRequiredFunction = setting.IsRequiredFunction,
                            IsRequired = setting.IsRequired,
                            Options = setting.Options,
                            Module = module.Id
                        });
                    }
                }
            }

            // A second pass, after all groups exist, so an extension can add to a group from any
            // module, whatever order the modules come in.
            foreach (var module in modules)
            {
                foreach (var settingGroupExtension in module.SettingGroupExtensions)
                {
                    // Extensions that target a missing group are skipped; two groups with the same
                    // id make SingleOrDefault throw.
                    var groupModel = combinedSettings.SingleOrDefault(x => x.Id == settingGroupExtension.ExtendGroupId);

                    if (groupModel == null)
                    {
                        continue;
                    }

                    foreach (var setting in settingGroupExtension.Settings)
                    {
                        // This is a bit experimental: In Mimedor Architect v4.0.4, extensions can modify the display
                        // of setting fields. If they ALSO contain new setting fields, chances are that the setting won't exist.
                        // By doing it here I hope that we can get away with only handling a new setting field once if we find
                        // more than one Module that tries to contribute a setting field of the same Id. 
                        if (groupModel.Settings.SingleOrDefault(x => x.Id == setting.Id) != null)
                        {
                            continue;
                        }

                        var foundCreationSetting = application.CreationSettings.SingleOrDefault(x => x.Key == setting.Id);

                        groupModel.Settings.Add(new ModuleSettingPersistable
                        {
                            Id = setting.Id,
                            Title = setting.Title,
                            Value = creationSettingValueById.TryGetValue(setting.Id, out var value) ? value : foundCreationSetting?.Value ?? setting.DefaultValue,
                            ControlType = setting.ControlType,
                            OrderPriority = setting.OrderPriority,
                            Hint = setting.Hint,
                            IsActiveFunction = setting.IsActiveFunction,
                            IsRequiredFunction = setting.IsRequiredFunction,
                            IsRequired = setting.IsRequired,
                            Options = setting.Options,
                            Module = module.Id
                        });
                    }
                }
            }

            combinedSettings = combinedSettings.OrderBy(x => x.Title).ToList();

            foreach (var applicationModuleSettingsPersistable in combinedSettings)
            {
                applicationModuleSettingsPersistable.Settings = applicationModuleSettingsPersistable.Settings.OrderBy(x => x.Title).ToList();
            }

            return combinedSettings;
        }


        /// <summary>
        /// Splits the combined groups: application-level groups replace the application's own list,
        /// and user-level groups go to the user settings loaded from app data. The combined list is
        /// built before the list is replaced, since the current values are read from it.
        /// </summary>
        private void UpdateApplicationSettings(ApplicationPersistable application)
        {
            _logger.TrackTask("Installing Application Settings", () =>
            {
                var allModuleSettings = GetAllApplicationSettings(application);

                application.ModuleSettingGroups = allModuleSettings
                    .Where(x => x.Type == SettingGroupPersistableType.ApplicationSettings)
                    .OrderBy(x => x.Title)
                    .ToList();

                var applicationUser = UserSettingsPersistable.LoadFromAppData();

                applicationUser.AddOrUpdatedModuleSettings(allModuleSettings
                    .Where(x => x.Type == SettingGroupPersistableType.UserSettings)
                    .OrderBy(x => x.Title)
                    .ToList());
            });
        }

        /// <summary>
        /// Writes a downloaded module archive into the cache inside progress tracking and the
        /// bulk-operation wrapper.
        /// </summary>
        public void SaveModule(byte[] file, string moduleId, string version)
        {
            var message = $"Writing {moduleId} {version} to module cache";

            _logger.TrackTask(
                message,
                $"Wrote {moduleId} {version} to module cache",
                () =>
                {
                    ModuleHelper.TrackBulkModuleOperation(() =>
                    {
                        SaveModuleInternal(file, moduleId, version);
                    });
                });
        }

        /// <summary>
        /// Caches the archive under "id.version", e.g. "Foo.1.2.0". A missing folder is extracted
        /// and gets an integrity file; an existing folder that passes the check is left alone. A
        /// failed check deletes the folder and tries again.
        /// </summary>
        private void SaveModuleInternal(byte[] file, string moduleId, string version, int retryCount = 0)
        {
            var moduleKey = moduleId + "." + version;
            var cachePath = Path.Combine(_solutionContext.ModulesRepositoryPath, moduleKey);

            // The first call has a count of 0, so there are up to ten retries before this
            // exception; the count is only raised by the integrity branch below.
            if (retryCount >= 10)
            {
                throw new Exception(
                    $"Exceeded maximum retries to save module [{moduleKey}].\n\nThis typically occurs when another process has locked the cached module files [{cachePath}]\n" +
                    $"(e.g. Another instance of Mimedor Architect, an debugger attached to an SF, etc.).\n\n" +
                    $"Try shutting down all Software Factory Executions, and ensure that all programs that could be\n" +
                    $"locking those files have been closed.\n\n" +
                    $"Contact support if the problem still persists after troubleshooting.");
            }

            if (!Directory.Exists(cachePath))
            {
                using var zipArchive = new ZipArchive(new MemoryStream(file));

                // Extraction and the integrity file both use the same folder, so the check later
                // sees exactly what was written from this archive.
                zipArchive.ExtractToDirectory(Path.Combine(_solutionContext.ModulesRepositoryPath, moduleKey));
                ModuleIntegrityHelper.WriteIntegrityFile(cachePath, zipArchive);
            }
            else if (!ModuleIntegrityHelper.CheckIntegrity(cachePath))
            {
                retryCount++;
                Log.Warning($"Module could not be written to cache. Retrying ({retryCount} of 10).");

                // If the delete cannot remove the folder, it still exists on the retry and goes
                // through the integrity check again, which is how the retry limit can be reached.
                LocalResourceUtils.DeleteDirectoryTree(cachePath, new List<(string, Exception)>());
                SaveModuleInternal(file, moduleId, version, retryCount);
            }
        }
    }
}
