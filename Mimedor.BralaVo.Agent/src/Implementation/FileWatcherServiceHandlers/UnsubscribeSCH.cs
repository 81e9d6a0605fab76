/*
 * Ends a package subscription. Given the unique identifier the subscription was created with, it
 * switches off the file-system caching keyed by that identifier and removes the matching watch.
 * The identifier is the only link to the earlier subscription, so it must match exactly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Mimedor.BralaVo.Agent.Contracts.FileWatcherService;
using Mimedor.BralaVo.Agent.FileWatching;
using Mimedor.BralaVo.Agent.Persistence;

namespace Mimedor.BralaVo.Agent.Implementation.FileWatcherServiceHandlers;

/// <summary>
/// Handler for <see cref="FileWatcherService.Unsubscribe"/>
/// </summary>
public class UnsubscribeSCH
{
    private readonly IEventPublishingFileWatcher _eventPublishingFileWatcher;
    /// <summary>
    /// Initializes a new instance of <see cref="UnsubscribeSCH>"/>
    /// </summary>
    public UnsubscribeSCH(IEventPublishingFileWatcher eventPublishingFileWatcher)
    {
        _eventPublishingFileWatcher = eventPublishingFileWatcher;
    }

    /// <summary>
    /// Handler for <see cref="FileWatcherService.Unsubscribe"/>
    /// </summary>
    public async Task Handle(UnsubscribeDTO dto, CancellationToken cancellationToken = default)
    {
        // The identifier is validated before anything else, so neither caching nor the watcher is
        // touched when it is empty. A whitespace-only identifier passes this check.
        if (string.IsNullOrEmpty(dto.UniqueIdentifier))
        {
            throw new ArgumentException($"{nameof(dto.UniqueIdentifier)} is null or empty");
        }

        FileSystem.DisableCachingFor(dto.UniqueIdentifier);

        _eventPublishingFileWatcher.Unsubscribe(dto.UniqueIdentifier);
    }
}
