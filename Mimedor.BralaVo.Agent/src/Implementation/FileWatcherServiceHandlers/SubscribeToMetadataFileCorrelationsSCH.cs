using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Mimedor.BralaVo.Agent.Contracts.FileWatcherService;
using Mimedor.BralaVo.Agent.FileWatching;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Agent.Services.FileWatching;

namespace Mimedor.BralaVo.Agent.Implementation.FileWatcherServiceHandlers;

/// <summary>
/// Handler for <see cref="FileWatcherService.SubscribeToMetadataFileCorrelations"/>
/// </summary>
public class SubscribeToMetadataFileCorrelationsSCH
{
    private readonly IEventPublishingFileWatcher _eventPublishingFileWatcher;
    private readonly ISolutionContext _solutionContext;
    /// <summary>
    /// Initializes a new instance of <see cref="SubscribeToMetadataFileCorrelationsSCH>"/>
    /// </summary>
    public SubscribeToMetadataFileCorrelationsSCH(IEventPublishingFileWatcher eventPublishingFileWatcher, ISolutionContext solutionContext)
    {
        _eventPublishingFileWatcher = eventPublishingFileWatcher;
        _solutionContext = solutionContext;
    }

    /// <summary>
    /// Handler for <see cref="FileWatcherService.SubscribeToMetadataFileCorrelations"/>
    /// </summary>
    public async Task Handle(SubscribeToMetadataFileCorrelationsDTO dto, CancellationToken cancellationToken = default)
    {
        // Whitespace-only values are rejected here as well, which is stricter than the
        // null-or-empty checks in the other watcher handlers.
        if (string.IsNullOrWhiteSpace(dto.ApplicationId))
        {
            throw new Exception($"{nameof(dto.ApplicationId)} is null or empty");
        }
        if (string.IsNullOrWhiteSpace(dto.UniqueIdentifier))
        {
            throw new Exception($"{nameof(dto.UniqueIdentifier)} is null or empty");
        }

        // The application id must resolve to a known application; the watched file is its output
        // log, not a path given by the caller.
        var outputLog = _solutionContext.GetApplication(dto.ApplicationId).GetOutputLogPath();

        // This needs to exist before someone tries to auto-subscribe to it, but no harm in running it on all such systems.
        Directory.CreateDirectory(Path.GetDirectoryName(outputLog));

        var subscription = new FileWatchSubscription(dto.UniqueIdentifier,
            WatchCriteria.File(outputLog));
        // The subscription watches a single file, and the log may not exist yet when this is set
        // up.
        _eventPublishingFileWatcher.Subscribe(subscription);
    }
}
