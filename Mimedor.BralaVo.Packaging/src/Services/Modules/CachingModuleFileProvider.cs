/*
 * Supplies module packages, their parsed .imodspec configurations and their designer
 * configurations during module installation. It reads from an on-disk module cache under the
 * solution's modules repository path and falls back to downloading from the configured
 * repositories. GetConfiguration and GetDesignerConfigs check an in-memory dictionary first, then
 * the disk cache via CacheExists, and then the downloaded package from GetFile, which ModuleHelper
 * parses. Each lookup result is memoized per module id and version in plain dictionaries owned by
 * the instance, and most slow steps are wrapped in _logger.TrackTask with start and finish
 * messages. DeleteModuleCacheIfExists removes a module's folder from that cache but does not touch
 * the memoized answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata.Ecma335;
using System.Threading;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Agent.Services.Events;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.Utils;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Packaging.Services.Modules
{
    internal class CachingModuleFileProvider : IModuleDataProvider
    {
        private readonly IModuleRepositoryProvider _moduleRepositoryProvider;
        private readonly ISolutionContext _solutionContext;
        private readonly string _preferredRepository;
        /// <summary>
        /// Compared case-insensitively, unlike the cache dictionaries below, whose tuple keys use
        /// default case-sensitive string equality; so "Core" and "core" count as the same top-level
        /// module but as different cache entries.
        /// </summary>
        private readonly HashSet<string> _topLevelModuleIds;
        /// <summary>
        /// When set, GetConfiguration bypasses the disk cache only for top-level modules, while
        /// GetDesignerConfigs bypasses it for every module.
        /// </summary>
        private readonly bool _forceReinstall;
        private readonly IModuleInstallationLogger _logger;

        /// <summary>
        /// Downloaded packages per (id, version); a null from a not-found download is stored too,
        /// so the onNotFound callback runs at most once per key.
        /// </summary>
        private readonly Dictionary<(string, string), ModuleFile> _imodCache = new();
        private readonly Dictionary<(string, string), ModuleConfigurationPersistable> _imodSpecCache = new();
        private readonly Dictionary<(string, string), IReadOnlyCollection<ApplicationDesignerPersistable>> _designerConfigsCache = new();
        /// <summary>
        /// Keyed by (id, version, relative path); only paths found to exist are stored, because a
        /// failed check throws before the Add.
        /// </summary>
        private readonly Dictionary<(string, string, string), string> _cachedModuleFilePath = new();
        /// <summary>
        /// Remembers the File.Exists result for each module's .imodspec; nothing in this class
        /// removes entries, so a later delete does not change the remembered answer.
        /// </summary>
        private readonly Dictionary<(string, string), bool> _cacheExists = new();

        public CachingModuleFileProvider(
            IModuleRepositoryProvider moduleRepositoryProvider,
            string preferredRepository,
            IEnumerable<string> topLevelModuleIds,
            ISolutionContext solutionContext,
            bool forceReinstall,
            IModuleInstallationLogger logger)
        {
            _moduleRepositoryProvider = moduleRepositoryProvider;
            _preferredRepository = preferredRepository;
            _solutionContext = solutionContext;
            _forceReinstall = forceReinstall;
            _logger = logger;
            // Copied into a set so the Contains check in GetConfiguration is a case-insensitive
            // lookup; a null sequence throws here.
            _topLevelModuleIds = topLevelModuleIds.ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        public ModuleFile GetFile(string id, string version, Action onNotFound)
        {
            var key = (id, version);
            if (!_imodCache.ContainsKey(key))
            {
                // Downloads through the private overload, which tries the preferred repository
                // before the others.
                _imodCache.Add(key, GetFile(id, version, _preferredRepository, onNotFound));
            }

            return _imodCache[key];
        }

        private ModuleConfigurationPersistable GetCachedModuleConfig(string moduleId, string version)
        {
            return _logger.TrackTask($"Reading cached module config for {moduleId} {version}", $"Read cached module config for {moduleId} {version}", () =>
            {
                var moduleKeyName = $"{moduleId}.{version}";
                // Goes through the memoized CacheExists, so the result may come from an earlier
                // check rather than from the disk as it is now.
                if (!CacheExists(moduleId, version))
                {
                    throw new Exception($".imodspec file [{moduleKeyName}.imodspec] does not exist in cache.");
                }

                return XmlSerializationHelper.LoadFromFile<ModuleConfigurationPersistable>(
                    GetAbsoluteModSpecPath(moduleId, version),
                    false,
                    null,
                    null,
                    false);
            });
        }

        private string GetAbsoluteModSpecPath(string moduleId, string version)
        {
            var moduleKeyName = $"{moduleId}.{version}";
            // For id "Core" and version "1.2" this gives
            // <ModulesRepositoryPath>/Core.1.2/Core.1.2.imodspec; the folder name is the same key
            // that DeleteModuleCacheIfExists removes.
            return Path.Combine(_solutionContext.ModulesRepositoryPath, moduleKeyName, $"{moduleKeyName}.imodspec");
        }

        public bool CacheExists(string moduleId, string version)
        {
            // A remembered answer skips TrackTask entirely, so only the first check per module is
            // logged.
            if (_cacheExists.TryGetValue((moduleId, version), out var exists))
            {
                return exists;
            }

            return _logger.TrackTask($"Checking file system for {moduleId} {version}", $"Checked file system for {moduleId} {version}",
                () =>
                {
                    var modSpecPath = GetAbsoluteModSpecPath(moduleId, version);
                    var result = File.Exists(modSpecPath);
                    _cacheExists.Add((moduleId, version), result);
                    return result;
                });

        }

        private string GetCachedModuleFilePath(string moduleId, string version, string relativePath)
        {
            if (_cachedModuleFilePath.TryGetValue((moduleId, version, relativePath), out var result))
            {
                return result;
            }

            return _logger.TrackTask($"Determining cached module file path for \"{relativePath}\" ({moduleId} {version})", $"Determined cached module file path for \"{relativePath}\" ({moduleId} {version})", () =>
            {
                var moduleKeyName = $"{moduleId}.{version}";
                // A module that is not cached at all fails here with a different message than a
                // cached module that lacks the requested file.
                if (!CacheExists(moduleId, version))
                {
                    throw new Exception($"Module {moduleId} {version} is not cached.");
                }

                var path = Path.Combine(_solutionContext.ModulesRepositoryPath, moduleKeyName, relativePath);
                if (!File.Exists(path))
                {
                    throw new Exception($"Cached item does not exist at {path}");
                }

                _cachedModuleFilePath.Add((moduleId, version, relativePath), path);

                return path;
            });
        }

        public void DeleteModuleCacheIfExists(string moduleId, string version, int retryCount = 1)
        {
            _logger.TrackTask($"Deleting {moduleId} {version} from cache", $"Deleted {moduleId} {version} from cache", () =>
            {
                var moduleKeyName = $"{moduleId}.{version}";
                var errors = new List<(string, Exception)>();
                // Failures are collected into errors instead of being thrown, which is what allows
                // the retry below.
                LocalResourceUtils.DeleteDirectoryTree(
                    folderPath: Path.Combine(_solutionContext.ModulesRepositoryPath, moduleKeyName),
                    failedDeletes: errors);

                if (errors.Any())
                {
                    // With the default retryCount of 1, this retries once after 100 ms. The
                    // recursive call receives the decremented count, so if it fails again it
                    // throws the IOException that lists each collected message.
                    if (retryCount > 0)
                    {
                        Thread.Sleep(100);
                        DeleteModuleCacheIfExists(moduleId, version, --retryCount);
                    }
                    else
                    {
                        throw new IOException($"Failed to delete module [{moduleKeyName}] for the following reasons: {Environment.NewLine}{string.Join(Environment.NewLine, errors.Select(x => x.Item2.Message))}");
                    }
                }

                // Polls up to 50 times at 100 ms intervals, about five seconds, for the folder to
                // disappear; if it is still present after that, the IOException below is thrown.
                for (var i = 0; i < 50; i++)
                {
                    if (!Directory.Exists(Path.Combine(_solutionContext.ModulesRepositoryPath, moduleKeyName)))
                    {
                        return;
                    }

                    Thread.Sleep(100);
                }

                throw new IOException($"Deleting of module [{moduleKeyName}] is taking too long. Try reinstalling.");
            });
        }

        public ModuleConfigurationPersistable GetConfiguration(string id, string version, Action onNotFound)
        {
            var key = (id, version);

            if (_imodSpecCache.TryGetValue(key, out var module))
            {
                return module;
            }

            // The disk cache is skipped only when the module is top-level and force reinstall is
            // on. For example, with forceReinstall set, top-level "App" is always downloaded,
            // while its dependency "Lib" is still read from disk if its .imodspec exists.
            if (!(_topLevelModuleIds.Contains(id) && _forceReinstall)
                && CacheExists(id, version))
            {
                module = GetCachedModuleConfig(id, version);
                _imodSpecCache[key] = module;

                return module;
            }

            // Reached when the module is not cached or is being force-reinstalled; a null here
            // means onNotFound has already run.
            var file = GetFile(id, version, onNotFound);
            if (file == null)
            {
                return null;
            }

            using var stream = new MemoryStream(file.File);
            module = ModuleHelper.GetModuleConfiguration(stream, "(downloaded module)");
            // AbsolutePath points at where the .imodspec sits in the disk cache, even though this
            // configuration was parsed from the downloaded bytes.
            module.AbsolutePath = Path.GetFullPath(GetAbsoluteModSpecPath(id, version));
            _imodSpecCache[key] = module;

            return module;
        }

        public IReadOnlyCollection<ApplicationDesignerPersistable> GetDesignerConfigs(string moduleId, string version)
        {
            var key = (moduleId, version);

            if (_designerConfigsCache.TryGetValue(key, out var configurations))
            {
                return configurations;
            }

            return _logger.TrackTask($"Loading designer configs for {moduleId} {version}", $"Loaded designer configs for {moduleId} {version}", () =>
            {
                // Passing null for onNotFound means a module missing from every repository raises
                // an exception rather than yielding null.
                var config = GetConfiguration(moduleId, version, null);
                if (config is null)
                {
                    return null;
                }

                // The packager records where it placed each designer in the spec's index, for
                // example "designer/Domain.designer.config" (named after the designer).
                var designers = config.IndexEntries
                    .Where(x => x.Type == ModuleIndexEntryType.Designer)
                    .Select(x => x.Location.Replace('\\', '/'))
                    .ToArray();

                // Unlike GetConfiguration, this checks only _forceReinstall, so with force
                // reinstall on, every module's designers come from the downloaded package,
                // top-level or not.
                if (!_forceReinstall && CacheExists(moduleId, version))
                {
                    // Each designer location is resolved inside the module's cache folder and must
                    // exist there, otherwise GetCachedModuleFilePath throws.
                    configurations = designers
                        .Select(x => ApplicationDesignerPersistable.Load(GetCachedModuleFilePath(moduleId, version, x)))
                        .ToList();

                    _designerConfigsCache.Add(key, configurations);
                    return configurations;
                }

                // Reuses the package memoized by GetFile when GetConfiguration already downloaded
                // it; otherwise the package is downloaded now, and the listed designer files are
                // extracted from it.
                using var fileStream = new MemoryStream(GetFile(moduleId, version, null).File);
                configurations = ModuleHelper.GetDesignerConfigurations(fileStream, designers, "(downloaded module)");
                _designerConfigsCache.Add(key, configurations);
                return configurations;
            });
        }

        private ModuleFile GetFile(string moduleId, string version, string preferredRepository, Action onNotFound)
        {
            return _logger.TrackTask($"Downloading module {moduleId} {version}", $"Downloaded module {moduleId} {version}",
                () =>
                {
                    if (string.IsNullOrWhiteSpace(moduleId))
                    {
                        throw new ArgumentNullException(nameof(moduleId), "ModuleId must be specified");
                    }

                    if (_moduleRepositoryProvider == null)
                    {
                        throw new InvalidOperationException("Cannot retrieve modules if no ModuleRepositoryProvider has been set.");
                    }

                    // Repositories whose Address equals preferredRepository come first, then all
                    // others in ResolveAll order. For example, with repositories A, B and C and B
                    // preferred, the order is B, A, C.
                    foreach (var moduleRepository in _moduleRepositoryProvider.ResolveAll().Where(x => x.Address == preferredRepository)
                                 .Concat(_moduleRepositoryProvider.ResolveAll().Where(x => x.Address != preferredRepository)).ToList())
                    {
                        try
                        {
                            // The asynchronous download is waited on synchronously, and each
                            // progress report is republished as a ModuleDownloadingEvent carrying
                            // the bytes done and the total.
                            var file = moduleRepository.Download(moduleId, version,
                                onProgress: p => DomainPublisher.Instance.Publish(new ModuleDownloadingEvent(moduleId, version, p.DoneBytes,
                                    p.TotalBytes))).ConfigureAwait(false).GetAwaiter().GetResult();
                            // A null result or an exception from one repository moves on to the
                            // next, so only a miss in every repository reaches the code below.
                            if (file != null)
                            {
                                Log.Debug($"Downloaded {moduleId} {version} from {moduleRepository.Address}");
                                return file;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // With a callback, the caller handles the missing module and gets null;
                    // without one, the lookup fails with an exception.
                    if (onNotFound != null)
                    {
                        onNotFound();
                        return null;
                    }

                    throw new Exception($"Unable to find module {moduleId} {version}.");
                });
        }
    }
}
