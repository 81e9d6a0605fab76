/*
 * Rebuilds the file-system watches over file-based asset repositories. Handle does no watching
 * itself: it passes Subscribe to the task tracker under a name and a completion message. Subscribe
 * first clears every existing watch. It then adds one watch per file-based repository whose full
 * address is an existing directory.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Packaging.Services;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Agent.Implementation.AssetRepositoryServiceHandlers;

/// <summary>
/// Handler for <see cref="AssetRepositoryService.WatchRepositories"/>
/// </summary>
public class WatchRepositoriesSCH
{
    readonly IAssetRepositoryFileWatcher _assetRepositoryFileWatcher;
    private readonly ITaskTracker _taskTracker;
    private readonly Mimedor.BralaVo.Packaging.Services.IAssetRepositoryService _assetRepositoryService;
    /// <summary>
    /// Initializes a new instance of <see cref="WatchRepositoriesSCH>"/>
    /// </summary>
    public WatchRepositoriesSCH(IAssetRepositoryFileWatcher assetRepositoryFileWatcher, Mimedor.BralaVo.Packaging.Services.IAssetRepositoryService assetRepositoryService, ITaskTracker taskTracker)
    {
        _assetRepositoryFileWatcher = assetRepositoryFileWatcher;
        _taskTracker = taskTracker;
        _assetRepositoryService = assetRepositoryService;
    }

    /// <summary>
    /// Handler for <see cref="AssetRepositoryService.WatchRepositories"/>
    /// </summary>
    public async Task Handle(CancellationToken cancellationToken = default)
    {
        _taskTracker.StartTask(
            name: "Setting up Module watchers",
            onCompletionMessage: "Set up Module watchers",
            action: Subscribe);
    }

    /// <summary>
    /// Subscribes to file systems changes in <see cref="Persistence.Model.AssetRepositoryEntry"/>
    /// which are file asset repositories.
    /// </summary>
    public void Subscribe()
    {
        // Clearing first keeps the watcher in step with the current repository list. A repository
        // removed since the last run loses its watch, and a repository still present is not added
        // on top of an earlier watch.
        _assetRepositoryFileWatcher.UnsubscribeAll();

        var subscribed = _assetRepositoryService.GetRepositories()
            .Where(x => x.IsFileBased);

        foreach (var s in subscribed)
        {
            // Repositories whose folder is missing are skipped without a log line. Such a
            // repository gets a watch only when Subscribe runs again after the folder exists.
            if (System.IO.Directory.Exists(s.FullAddress))
            {
                Log.Info("Watching repository location: " + s.FullAddress);
                _assetRepositoryFileWatcher.Subscribe(s.FullAddress);
            }
        }
    }
}
