/*
 * Starts watching a package folder under a caller-chosen identifier. After both inputs are
 * validated, file-system caching is switched on for the folder, keyed by that identifier. A
 * directory watch filtered by the package file extension patterns is then registered under the
 * same identifier. The unsubscribe handler uses that identifier to undo both steps.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Mimedor.BralaVo.Agent.Contracts.FileWatcherService;
using Mimedor.BralaVo.Agent.FileWatching;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Services.FileWatching;

namespace Mimedor.BralaVo.Agent.Implementation.FileWatcherServiceHandlers;

/// <summary>
/// Handler for <see cref="FileWatcherService.SubscribePackage"/>
/// </summary>
public class SubscribePackageSCH
{
    private readonly IEventPublishingFileWatcher _eventPublishingFileWatcher;
    /// <summary>
    /// Initializes a new instance of <see cref="SubscribePackageSCH>"/>
    /// </summary>
    public SubscribePackageSCH(IEventPublishingFileWatcher eventPublishingFileWatcher)
    {
        _eventPublishingFileWatcher = eventPublishingFileWatcher;
    }

    /// <summary>
    /// Handler for <see cref="FileWatcherService.SubscribePackage"/>
    /// </summary>
    public async Task Handle(SubscribePackageDTO dto, CancellationToken cancellationToken = default)
    {
        // Both checks run before any state changes, so a rejected request leaves no caching or
        // watch behind. A whitespace-only value passes these checks.
        if (string.IsNullOrEmpty(dto.FolderPath))
        {
            throw new ArgumentException($"{nameof(dto.FolderPath)} is null or empty");
        }
        if (string.IsNullOrEmpty(dto.UniqueIdentifier))
        {
            throw new ArgumentException($"{nameof(dto.UniqueIdentifier)} is null or empty");
        }

        FileSystem.EnableCachingFor(dto.FolderPath, dto.UniqueIdentifier);

        var subscription = new FileWatchSubscription(dto.UniqueIdentifier,
            WatchCriteria.Directory(dto.FolderPath, true, PersistenceMetadata.PackageFileExtensionPatterns));
        _eventPublishingFileWatcher.Subscribe(subscription);
    }
}
