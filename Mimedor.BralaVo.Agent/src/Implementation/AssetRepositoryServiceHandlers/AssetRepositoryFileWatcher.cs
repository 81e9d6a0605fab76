/*
 * Watches asset repository folders for module package files and tells the applications that use a
 * changed module. Subscribe wraps a repository path in an AssetRepositoryFolderWatchSubscription,
 * and the base watcher calls RaiseChange for reported files. RaiseChange reads the module id and
 * semantic version from the file name and looks up applications with that exact module. When any
 * match, it publishes one event listing them with the repository. Files whose names do not fit the
 * pattern are ignored.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Mimedor.BralaVo.Agent.Events;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Services.FileWatching;
using Mimedor.BralaVo.CrossPlatform.IO;

namespace Mimedor.BralaVo.Agent.Implementation.AssetRepositoryServiceHandlers;

public class AssetRepositoryFileWatcher : FileWatcher, IAssetRepositoryFileWatcher
{
    /// <summary>
    /// Static, so lookups and publishes are serialized across every instance, not only within one
    /// watcher.
    /// </summary>
    private static readonly object Lock = new();

    private readonly IEventAggregator _eventAggregator;
    private readonly ISolutionPersistenceManager _solutionPersistenceManager;

    public AssetRepositoryFileWatcher(IEventAggregator eventAggregator, ISolutionPersistenceManager solutionPersistenceManager)
    {
        _eventAggregator = eventAggregator;
        _solutionPersistenceManager = solutionPersistenceManager;
    }

    public bool Subscribe(string repository)
    {
        return base.Subscribe(new AssetRepositoryFolderWatchSubscription(repository));
    }

    protected override void RaiseChange(string subscriptionName, string filePath, FileWatchSubscription subscription)
    {
        if (subscription is AssetRepositoryFolderWatchSubscription assetRepositoryFolderWatchSubscription)
        {
            // Group 1 is lazy and stops at the first dot that leads to a valid version ending in
            // ".imod". "My.Mod.1.2.3-beta.1+build.5.imod" gives id "My.Mod", version 1.2.3,
            // pre-release "beta.1" and build "build.5".
            var match = Regex.Match(Path.GetFileName(filePath), @"^(.*?)\.(0|[1-9]\d*)\.(0|[1-9]\d*)\.(0|[1-9]\d*)(?:-((?:0|[1-9]\d*|\d*[a-zA-Z-][0-9a-zA-Z-]*)(?:\.(?:0|[1-9]\d*|\d*[a-zA-Z-][0-9a-zA-Z-]*))*))?(?:\+([0-9a-zA-Z-]+(?:\.[0-9a-zA-Z-]+)*))?\.imod$");
            if (!match.Success)
            {
                return;
            }

            lock (Lock)
            {
                var moduleId = match.Groups[1].Value;
                // The version is rebuilt from the groups so it keeps the suffix exactly as in the
                // file name. Group 5 (pre-release) and group 6 (build) are each appended only when
                // present.
                var version = $"{match.Groups[2]}.{match.Groups[3]}.{match.Groups[4]}" +
                    (match.Groups[5].Success ? $"-{match.Groups[5]}" : "") + (match.Groups[6].Success ? $"+{match.Groups[6]}" : "");

                // A new SolutionContext is built on each change to read applications through the
                // persistence manager. Id and version are compared ignoring case.
                var applications = new SolutionContext(_solutionPersistenceManager)
                    .GetApplications()
                    .Where(x => x.Modules.Any(c => c.ModuleId.Equals(moduleId, StringComparison.InvariantCultureIgnoreCase) && c.Version.Equals(version, StringComparison.InvariantCultureIgnoreCase)))
                    .ToList();

                // No event is published when no application uses that module version.
                if (applications.Any())
                {
                    _eventAggregator.Publish(new AssetRepositoryModuleUpdatedEventMessage(
                        applicationIds: applications.Select(x => x.Id).ToArray(),
                        moduleId: moduleId,
                        moduleVersion: version,
                        repository: assetRepositoryFolderWatchSubscription.Repository));
                }
            }
        }
    }

    /// <summary>
    /// Explicit implementation exposing the base UnsubscribeAll through
    /// IAssetRepositoryFileWatcher.
    /// </summary>
    FileWatchSubscription[] IAssetRepositoryFileWatcher.UnsubscribeAll()
    {
        return base.UnsubscribeAll();
    }
}
