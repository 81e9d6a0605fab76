/*
 * Serves modules from the .imod files in one local directory through the same repository interface
 * as the HTTP-backed repository. Callers can search, list versions, read details, download and
 * upload without knowing where modules live. Every query first calls GetGroupedModules, which
 * scans the directory, parses each file's module configuration through a per-file cache, filters
 * by prerelease and client compatibility, and groups files by lower-cased module id. The public
 * methods then pick entries from those groups by id and parsed version. Both caches are static and
 * keyed by path, so all instances that point at the same directory share them under their locks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.Utils.Logging;
using ModuleConfigurationPersistable = Mimedor.BralaVo.Agent.Persistence.Model.Module.ModuleConfigurationPersistable;

namespace Mimedor.BralaVo.Packaging.Services.Modules;

public class FileSystemModuleRepository : IModuleRepository
{
    /// <summary>
    /// Every module served from disk is reported with this license level, whatever its
    /// configuration holds.
    /// </summary>
    private const string LocalModuleMinimumLicenseRequired = "Professional";

    /// <summary>
    /// Shared by all instances and keyed by directory path; read and written only while
    /// CachedGroupedModulesLockObject is held.
    /// </summary>
    private static readonly Dictionary<string, CachedGroupedModulesEntry> CachedGroupedModules = new();
    private static readonly Lock CachedGroupedModulesLockObject = new();

    /// <summary>
    /// Keyed by file path, so each .imod is parsed again only when its last write time moves
    /// forward; guarded by its own lock.
    /// </summary>
    private static readonly Dictionary<string, CachedModuleConfigurationEntry> CachedModuleConfigurations = new();
    private static readonly Lock CachedModuleConfigurationsLockObject = new();

    private readonly string _fullPath;

    public FileSystemModuleRepository(string address, string fullPath)
    {
        Address = address;
        _fullPath = fullPath;
    }

    public string Address { get; }

    /// <summary>
    /// Keeps only the highest version of each module id, then applies the search terms and pages
    /// the result in memory.
    /// </summary>
    public Task<PagedResult<ModuleSearchResult>> SearchModules(ModuleSearchCriteria criteria, PagedSearchCriteria pagingCriteria, CancellationToken cancellationToken = default)
    {
        // Versions are compared as parsed NuGet versions, so the highest is chosen by version
        // precedence rather than by string order.
        var modules = GetGroupedModules(criteria.IncludePrerelease, criteria.IncludeIncompatible)
            .Select(x => x.OrderByDescending(y => NuGetVersion.Parse(y.ModuleConfiguration.Version)).First().ModuleConfiguration)
            .ToList();

        if (!string.IsNullOrWhiteSpace(criteria.SearchString))
        {
            // Terms are split on spaces and empty pieces are dropped. A module matches only when
            // every term appears, case-insensitively, in its id, summary or tags, so for "foo bar"
            // both "foo" and "bar" must each be found in one of those fields.
            var searchTerms = criteria.SearchString.ToLowerInvariant().Split(' ')
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToArray();
            modules = modules.Where(module => searchTerms.All(searchTerm =>
                    module.Id.ToLowerInvariant().Contains(searchTerm) ||
                    module.Summary?.ToLowerInvariant().Contains(searchTerm) == true ||
                    module.Tags?.ToLowerInvariant().Contains(searchTerm) == true))
                .ToList();
        }

        // PageCount rounds up: 25 modules at page size 10 give floor(2.5) = 2, plus 1 for the
        // remainder of 5, so 3 pages. Pages are 1-based, so page 2 skips the first 10 modules in
        // Id order.
        return Task.FromResult(new PagedResult<ModuleSearchResult>
        {
            TotalCount = modules.Count,
            PageCount = (int)Math.Floor((decimal)modules.Count / pagingCriteria.PageSize) + (modules.Count % pagingCriteria.PageSize > 0 ? 1 : 0),
            PageSize = pagingCriteria.PageSize,
            Page = pagingCriteria.PageNumber,
            Data = modules.ToList()
                .OrderBy(x => x.Id)
                .Skip((pagingCriteria.PageNumber - 1) * pagingCriteria.PageSize)
                .Take(pagingCriteria.PageSize)
                .Select(x => new ModuleSearchResult
                {
                    Authors = x.Authors,
                    Id = x.Id,
                    Summary = x.Summary,
                    Version = x.Version,
                    IconUrl = x.IconUrl,
                    SupportedClientVersions = x.SupportedClientVersions,
                    MinimumLicenseRequired = LocalModuleMinimumLicenseRequired
                })
                .ToList()
        });
    }

    /// <summary>
    /// Searches with prerelease and incompatible versions included so that any version on disk can
    /// be described; returns null when that id and version pair is absent.
    /// </summary>
    public Task<ModuleVersionDetails> GetModuleVersionDetails(string moduleId, string version, CancellationToken cancellationToken = default)
    {
        var targetVersion = GetGroupedModules(includePrerelease: true, includeIncompatible: true)
            .Where(x => string.Equals(x.Key, moduleId.ToLowerInvariant()))
            .SelectMany(x => x.ToList())
            .FirstOrDefault(x => new NuGetVersion(x.ModuleConfiguration.Version).Equals(new NuGetVersion(version)));

        if (targetVersion is null)
        {
            Log.Debug($"Module {moduleId} not found in \"{_fullPath}\"");
            return Task.FromResult<ModuleVersionDetails>(null);
        }

        var moduleConfiguration = targetVersion.ModuleConfiguration;
        // The published date is the file's last write time in local time, and the dependencies are
        // copied into API dependency objects.
        return Task.FromResult(new ModuleVersionDetails(moduleConfiguration.Id, moduleConfiguration.Version, moduleConfiguration.Description, moduleConfiguration.IconUrl, File.GetLastWriteTime(targetVersion.Path), moduleConfiguration.Authors, moduleConfiguration.ProjectUrl, moduleConfiguration.Tags, moduleConfiguration.ReleaseNotes, moduleConfiguration.SupportedClientVersions, moduleConfiguration.Dependencies.Select(x => new Api.ModuleDependency(x.ModuleId, x.VersionSpec)).ToList(), LocalModuleMinimumLicenseRequired));
    }

    /// <summary>
    /// Lists every version of the id that passes the two filters, newest first; each compatibility
    /// flag is worked out from that configuration's supported client versions.
    /// </summary>
    public Task<IList<ModuleVersion>> GetModuleVersions(string moduleId, bool includePreRelease, bool includeIncompatible, string clientVersion, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IList<ModuleVersion>>(GetGroupedModules(includePreRelease, includeIncompatible)
            .Where(x => string.Equals(x.Key, moduleId.ToLowerInvariant()))
            .SelectMany(x => x.ToList())
            .Select(x => new ModuleVersion(x.ModuleConfiguration.Version, ClientVersion.IsCompatible(x.ModuleConfiguration.SupportedClientVersions), LocalModuleMinimumLicenseRequired))
            .OrderByDescending(x => NuGetVersion.Parse(x.Version))
            .ToList());
    }

    /// <summary>
    /// Finds the file the same way as GetModuleVersionDetails, then reads it whole into memory;
    /// returns null when no file matches.
    /// </summary>
    public async Task<ModuleFile> Download(string moduleId, string version, Action<ProgressAmount> onProgress, CancellationToken cancellationToken)
    {
        var targetVersion = GetGroupedModules(includePrerelease: true, includeIncompatible: true)
            .Where(x => string.Equals(x.Key, moduleId.ToLowerInvariant()))
            .SelectMany(x => x.ToList())
            .FirstOrDefault(x => new NuGetVersion(x.ModuleConfiguration.Version).Equals(new NuGetVersion(version)));

        if (targetVersion is null)
        {
            Log.Debug($"Module {moduleId} {version} not found in \"{_fullPath}\"");
            return null;
        }

        var absolutePath = targetVersion.Path;
        // The progress total is the file size taken before the file is opened, and each report
        // pairs the bytes copied so far with it.
        var total = new FileInfo(absolutePath).Length;

        await using var sourceStream = File.Open(absolutePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        await using var destinationStream = new MemoryStream();

        await sourceStream.CopyToWithProgressAsync(destinationStream, new Progress<long>(done =>
        {
            onProgress?.Invoke(new ProgressAmount(done, total));
        }), cancellationToken);

        return new ModuleFile
        {
            Version = targetVersion.ModuleConfiguration.Version,
            File = destinationStream.ToArray()
        };
    }

    /// <summary>
    /// Buffers the whole stream because the bytes are needed twice: once to read the configuration
    /// and once to write the file.
    /// </summary>
    public Task Upload(bool force, Guid? organizationId, bool unlisted, Stream stream, CancellationToken cancellationToken = default)
    {
        using var ms = new MemoryStream();
        stream.CopyTo(ms);
        var file = ms.ToArray();

        // The stored file name is built from the module's own id and version, not from any name
        // supplied by the caller.
        var moduleConfiguration = FileSystemModuleRepository.GetModuleConfiguration(file, "N/A");
        var moduleFileName = $"{moduleConfiguration.Id}.{moduleConfiguration.Version}.imod";
        // Rejects names that are rooted, contain a directory part or hold characters invalid in
        // file names, so the write lands directly inside the repository directory.
        if (Path.IsPathRooted(moduleFileName) ||
            !string.Equals(Path.GetFileName(moduleFileName), moduleFileName, StringComparison.Ordinal) ||
            moduleFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            throw new Exception($"Module identifier \"{moduleConfiguration.Id}\" and version \"{moduleConfiguration.Version}\" do not form a valid file name.");
        }

        var filename = Path.Combine(_fullPath, moduleFileName);
        // Without force, an existing file with the same id and version is an error; with force it
        // is overwritten.
        if (!force && File.Exists(filename))
        {
            throw new Exception("File already exists.");
        }

        File.WriteAllBytes(filename, file);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns an empty list when the directory does not exist, without touching the cache.
    /// </summary>
    private IEnumerable<IGrouping<string, FileSystemModule>> GetGroupedModules(bool includePrerelease, bool includeIncompatible)
    {
        if (!Directory.Exists(_fullPath))
        {
            return new List<IGrouping<string, FileSystemModule>>();
        }

        // The whole scan runs under one static lock, so concurrent callers wait for one another
        // whatever directory they use.
        using var lockObject = CachedGroupedModulesLockObject.EnterScope();
        if (!CachedGroupedModules.TryGetValue(_fullPath, out var entry))
        {
            CachedGroupedModules.Add(_fullPath, entry = new CachedGroupedModulesEntry());
        }

        // The directory is rescanned on each call; the entry records the write time and the
        // grouped result of the latest scan.
        var directoryLastModified = Directory.GetLastWriteTimeUtc(_fullPath);

        entry.DirectoryLastWriteTimeUtc = directoryLastModified;
        // Files whose configuration could not be read come back null and are dropped here.
        // Grouping uses the lower-cased id, which is why the lookups lower-case moduleId before
        // comparing keys.
        entry.Data = Directory.EnumerateFiles(_fullPath, "*.imod", SearchOption.TopDirectoryOnly)
            .Select(x => new FileSystemModule
            {
                Path = Path.Combine(_fullPath, x),
                ModuleConfiguration = GetModuleConfiguration(Path.Combine(_fullPath, x))
            })
            .Where(x => x.ModuleConfiguration is not null &&
                        (includePrerelease || !x.ModuleConfiguration.IsPrerelease()) &&
                        (includeIncompatible || ClientVersion.IsCompatible(x.ModuleConfiguration.SupportedClientVersions)))
            .GroupBy(x => x.ModuleConfiguration.Id.ToLowerInvariant())
            .ToList();

        return entry.Data;
    }

    /// <summary>
    /// Parses a configuration from uploaded bytes, handing the context string to ModuleHelper along
    /// with the stream.
    /// </summary>
    private static ModuleConfigurationPersistable GetModuleConfiguration(byte[] file, string context)
    {
        using var ms = new MemoryStream(file);
        return ModuleHelper.GetModuleConfiguration(ms, context);
    }

    /// <summary>
    /// Any failure, including a missing file, yields null instead of an exception, and callers
    /// treat null as an unreadable module.
    /// </summary>
    private static ModuleConfigurationPersistable GetModuleConfiguration(string absolutePath)
    {
        try
        {
            if (!File.Exists(absolutePath))
            {
                throw new Exception("Could not find file at '" + absolutePath + "'");
            }

            using var lockObject = CachedModuleConfigurationsLockObject.EnterScope();
            if (!CachedModuleConfigurations.TryGetValue(absolutePath, out var entry))
            {
                CachedModuleConfigurations.Add(absolutePath, entry = new CachedModuleConfigurationEntry());
            }

            // A new entry starts at DateTime.MinValue, so the first call always parses. The
            // timestamp is stored before parsing, so if parsing throws, later calls return the
            // previous data (null for a new entry) until the file is written again.
            var fileLastModified = File.GetLastWriteTimeUtc(absolutePath);
            if (entry.FileLastWriteTimeUtc < fileLastModified)
            {
                using var stream = File.OpenRead(absolutePath);
                entry.FileLastWriteTimeUtc = fileLastModified;
                entry.Data = ModuleHelper.GetModuleConfiguration(stream, Path.GetFullPath(absolutePath));
            }

            return entry.Data;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Holds the latest scan of one directory and the directory write time seen at that scan.
    /// </summary>
    private class CachedGroupedModulesEntry
    {
        public DateTime DirectoryLastWriteTimeUtc { get; set; } = DateTime.MinValue;
        public IEnumerable<IGrouping<string, FileSystemModule>> Data { get; set; }
    }

    /// <summary>
    /// Holds the parsed configuration of one file and the write time at which it was parsed.
    /// </summary>
    private class CachedModuleConfigurationEntry
    {
        public DateTime FileLastWriteTimeUtc { get; set; } = DateTime.MinValue;
        public ModuleConfigurationPersistable Data { get; set; }
    }
}

/// <summary>
/// Pairs a parsed configuration with the path of the .imod file it came from; Download and
/// GetModuleVersionDetails use that path to read the file and its timestamp.
/// </summary>
public class FileSystemModule
{
    public ModuleConfigurationPersistable ModuleConfiguration { get; set; }
    public string Path { get; set; }
}
