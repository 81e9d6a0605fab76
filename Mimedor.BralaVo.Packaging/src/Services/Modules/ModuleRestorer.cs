/*
 * Restores installed modules into the local module store and reports which ones are still missing
 * or are incompatible with the running client. RestoreModules gathers each distinct module version
 * used by the chosen applications and checks that module's folder against its integrity manifest.
 * For folders that fail, it calls TryRestoreModule, which asks each configured repository in turn
 * for the exact version and saves the first matching download. Progress is reported through the
 * startTask and startSubTask callbacks. The counters and the downloaded file are filled inside
 * those callbacks, so results are only correct if the callbacks run their actions before
 * returning.
 */
using System;
using System.IO;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.BralaVo.Packaging.Api;

namespace Mimedor.BralaVo.Packaging.Services.Modules
{
    public class ModuleRestorer : IModuleRestorer
    {
        /// <summary>
        /// These values only select the logger method and prefix console lines; their numbers are
        /// not a severity order.
        /// </summary>
        private enum Level
        {
            Info = 0,
            Warn = 1,
            Debug = 2,
            Error = 3
        }

        private readonly IModulePersistenceManager _modulePersistenceManager;
        private readonly ISolutionContext _solutionContext;
        private readonly IModuleInstallationManager _moduleInstallationManager;
        private readonly IAssetRepositoryService _assetRepositoryService;
        private readonly IModuleRepositoryProvider _moduleRepositoryProvider;

        public ModuleRestorer(
            IModulePersistenceManager modulePersistenceManager,
            ISolutionContext solutionContext,
            IModuleInstallationManager moduleInstallationManager,
            IAssetRepositoryService assetRepositoryService,
            IModuleRepositoryProvider moduleRepositoryProvider)
        {
            _modulePersistenceManager = modulePersistenceManager;
            _solutionContext = solutionContext;
            _moduleInstallationManager = moduleInstallationManager;
            _assetRepositoryService = assetRepositoryService;
            _moduleRepositoryProvider = moduleRepositoryProvider;
        }

        public bool RestoreModules(string[] applicationIds, string clientVersion, StartTask startTask, StartSubTask startSubTask)
        {
            return ModuleHelper.TrackBulkModuleOperation(() =>
            {
                // An empty applicationIds array is treated as the multi-application case: it
                // restores nothing and returns true.
                var isForSingleApplication = applicationIds.Length == 1;
                var missingCount = 0;
                var incompatibleCount = 0;

                // Builds one entry per distinct (Id, Version) pair across the requested
                // applications, with the sorted names of every application using it; ids with no
                // matching application are ignored. Versions are parsed here, so an invalid one
                // throws before any task starts. Example: applications B and A both using Foo 1.0
                // give one entry with names [A, B].
                var installedModules = _solutionContext.GetApplications()
                    .Where(x => applicationIds.Contains(x.Id))
                    .SelectMany(application => _modulePersistenceManager.GetInstalledModules(application),
                        (application, module) => new {Module = (module.Id, module.Version), Application = application})
                    .GroupBy(x => x.Module, x => x.Application)
                    .Select(x => new
                    {
                        Detail = x.Key,
                        ParsedVersion = NuGetVersion.Parse(x.Key.Version),
                        ApplicationNames = x.Select(a => a.Name).OrderBy(n => n).ToArray()
                    })
                    .OrderBy(x => x.Detail.Item1)
                    .ThenBy(x => x.ParsedVersion)
                    .ToList();

                // For a single application the title shows the object returned by GetApplication;
                // otherwise it shows the requested count, e.g. "3 applications".
                startTask(
                    $"Restoring modules for {(!isForSingleApplication ? $"{applicationIds.Length} applications" : $"{_solutionContext.GetApplication(applicationIds[0])}")}",
                    () =>
                    {
                        // The client version is parsed only once the outer task's action runs.
                        var parsedClientVersion = NuGetVersion.Parse(clientVersion);

                        startTask("Checking modules", () =>
                        {
                            foreach (var installedModule in installedModules)
                            {
                                var module = installedModule.Detail;
                                
                                startSubTask($"Restoring {module.Item1} {module.Item2}", () =>
                                {
                                    // Usage is listed only when several applications were
                                    // requested: a single user is logged inline, and several go
                                    // into their own expandable task.
                                    if (!isForSingleApplication)
                                    {
                                        if (installedModule.ApplicationNames.Length == 1)
                                        {
                                            Mimedor.Utils.Logging.Log.Info($"Used by application \"{installedModule.ApplicationNames[0]}\"");
                                        }
                                        else
                                        {
                                            startTask($"Used by {installedModule.ApplicationNames.Length} applications, expand to see application names", () =>
                                            {
                                                foreach (var applicationName in installedModule.ApplicationNames)
                                                {
                                                    Mimedor.Utils.Logging.Log.Info(applicationName);
                                                }
                                            });
                                        }
                                    }
                                    
                                    // A module whose restore fails is counted as missing and skips
                                    // the compatibility check, so it is never also counted as
                                    // incompatible.
                                    var missing = IsMissing(module);
                                    if (missing && TryRestoreModule(module, startTask))
                                    {
                                        missing = false;
                                    }

                                    if (missing)
                                    {
                                        missingCount++;
                                        return;
                                    }

                                    // Configuration is read only after the module is known to be
                                    // on disk, either already intact or just restored.
                                    var moduleConfiguration = _solutionContext.GetModuleConfiguration(new InstalledModule(module.Item1, module.Item2, true, true, true, true, true, null));
                                    if (IsUnsupported(moduleConfiguration, parsedClientVersion))
                                    {
                                        incompatibleCount++;
                                    }
                                });
                            }
                        }, installedModules.Count);

                        if (missingCount > 0)
                        {
                            Log(Level.Warn, "One or more modules could not be restored");
                        }

                        if (incompatibleCount > 0)
                        {
                            Log(Level.Warn, $"One or more modules are incompatible with this version of Mimedor Architect ({parsedClientVersion}), " +
                                            "errors may occur during the Software Factory Execution");
                        }

                        if (missingCount > 0 || incompatibleCount > 0)
                        {
                            Log(Level.Warn, "Review previous log entries for more details");
                        }
                    }, onCompletionMessage: "Module restoration process complete");
                // Reads counters written inside the task callbacks; the result is true only when
                // every module is present and compatible.
                return missingCount == 0 && incompatibleCount == 0;
            });
        }

        public bool TryRestoreModule((string module, string version) module, StartTask startTask)
        {
            return ModuleHelper.TrackBulkModuleOperation(() =>
            {
                // Parsed once, so each download's version can be compared as a parsed value rather
                // than as text.
                var moduleVersion = NuGetVersion.Parse(module.version);

                // Repositories are tried in the order the service returns them; an empty list goes
                // straight to the final error and false.
                foreach (var repository in _assetRepositoryService.GetRepositories())
                {
                    var repositoryFullAddress = repository.FullAddress;
                    try
                    {
                        // Each address is resolved inside the try, so a failure in one repository,
                        // including a resolution error, is logged and the loop moves on to the
                        // next.
                        var moduleRepository = _moduleRepositoryProvider.Resolve(repositoryFullAddress);

                        ModuleFile response = null;

                        startTask("Downloading module", () =>
                        {
                            // The asynchronous download is waited on synchronously. Progress goes
                            // to the domain event publisher when one exists, and otherwise to the
                            // log as byte counts.
                            response = moduleRepository
                                .Download(
                                    module.module,
                                    module.version,
                                    p =>
                                    {
                                        if (DomainPublisher.Instance is not null)
                                        {
                                            DomainPublisher.Instance.Publish(new Mimedor.BralaVo.Agent.Services.Events.ModuleDownloadingEvent(module.module, module.version, p.DoneBytes, p.TotalBytes));
                                        }
                                        else
                                        {
                                            Mimedor.Utils.Logging.Log.Info($"Downloading {module.module}.{module.version} - {p.DoneBytes:N0} of {p.TotalBytes:N0} bytes completed.");
                                        }
                                    }).ConfigureAwait(false).GetAwaiter().GetResult();
                        });

                        // A null result means this repository did not supply the module, so the
                        // next one is tried.
                        if (response == null)
                        {
                            continue;
                        }

                        var receivedVersion = NuGetVersion.Parse(response.Version);
                        // A repository that returns another version, such as 1.1.0 for a request
                        // of 1.0.0, is skipped and nothing is saved.
                        if (receivedVersion != moduleVersion)
                        {
                            Log(Level.Debug, $"Try to get module {module.module} {moduleVersion} from \"{repositoryFullAddress}\" returned an incorrect version of {receivedVersion} instead of expected version of {moduleVersion}");
                            continue;
                        }

                        _moduleInstallationManager.SaveModule(response.File, module.module, module.version);

                        Log(Level.Info, $"Module {module.module} {module.version} restored from \"{repositoryFullAddress}\"");
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged only at Debug level because another repository may
                        // still succeed; the Error below is written only when none did.
                        Log(Level.Debug, $"Try to get module {module.module} {moduleVersion} from \"{repositoryFullAddress}\" threw an exception:{Environment.NewLine}{Environment.NewLine}" +
                                         $"{ex}");
                    }
                }

                Log(Level.Error, $"Module {module.module} {module.version} could not be restored.");
                return false;
            });
        }

        private static bool IsUnsupported(Agent.Persistence.Model.Module.ModuleConfigurationPersistable module,
            NuGetVersion clientVersion)
        {
            // A module with no supported-version range is treated as compatible with every client.
            if (string.IsNullOrWhiteSpace(module.SupportedClientVersions))
            {
                Log(Level.Debug, $"Module {module.Id} {module.Version} does not specify supported client versions");
                return false;
            }

            // A range that cannot be parsed throws here instead of counting as incompatible.
            var supportedClientVersion = VersionRange.Parse(module.SupportedClientVersions);
            if (supportedClientVersion.Satisfies(clientVersion))
            {
                return false;
            }

            Log(Level.Warn, $"Module {module.Id} {module.Version} with supported client version(s) of {supportedClientVersion} is not compatible with this version ({clientVersion}) of Mimedor Architect");
            return true;
        }

        private bool IsMissing((string Item1, string Item2) module)
        {
            // The folder name is the Id and version joined by a dot, e.g. Foo and 1.2.0 give
            // ModulesRepositoryPath/Foo.1.2.0. Any integrity failure, including a missing folder,
            // counts as missing.
            var path = $"{module.Item1}.{module.Item2}";
            var isIntact = ModuleIntegrityHelper.CheckIntegrity(Path.Combine(_solutionContext.ModulesRepositoryPath, path));
            if (isIntact)
            {
                Log(Level.Debug, $"Module {module.Item1}.{module.Item2} is already present and does not need to be restored");
            }
            return !isIntact;
        }

        private static void Log(Level level, string message)
        {
            // With no tracing sink, messages go to the console as e.g. "Warn - ModuleRestorer:
            // text".
            if (Mimedor.Utils.Logging.Log.Tracing == null)
            {
                Console.WriteLine($"{level} - {nameof(ModuleRestorer)}: {message}");
                return;
            }

            switch (level)
            {
                case Level.Info:
                    Mimedor.Utils.Logging.Log.Info(message);
                    break;
                case Level.Warn:
                    Mimedor.Utils.Logging.Log.Warning(message);
                    break;
                case Level.Debug:
                    Mimedor.Utils.Logging.Log.Debug(message);
                    break;
                case Level.Error:
                    // Error maps to the logger's Failure method.
                    Mimedor.Utils.Logging.Log.Failure(message);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(level), level, null);
            }
        }
    }
}
