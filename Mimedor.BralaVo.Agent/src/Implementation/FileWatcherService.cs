/*
 * Implements IFileWatcherService by resolving the matching handler from the IServiceProvider on
 * each call and awaiting its Handle method with the given DTO and cancellation token. The service
 * keeps no subscription state of its own; any such state lives in the handlers or their
 * dependencies.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.FileWatcherService;
using Mimedor.BralaVo.Agent.Implementation.FileWatcherServiceHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimedor.BralaVo.Agent.Implementation;

public class FileWatcherService : IFileWatcherService
{
    private readonly IServiceProvider _serviceProvider;

    public FileWatcherService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public async Task SubscribePackage(SubscribePackageDTO dto, CancellationToken cancellationToken = default)
    {
        // Completes when the handler's Handle completes and returns no result.
        await _serviceProvider.GetRequiredService<SubscribePackageSCH>().Handle(dto, cancellationToken);
    }

    public async Task Unsubscribe(UnsubscribeDTO dto, CancellationToken cancellationToken = default)
    {
        // Resolves its own handler type, separate from the subscribe handlers.
        await _serviceProvider.GetRequiredService<UnsubscribeSCH>().Handle(dto, cancellationToken);
    }

    public async Task SubscribeToMetadataFileCorrelations(SubscribeToMetadataFileCorrelationsDTO dto, CancellationToken cancellationToken = default)
    {
        // Passes the DTO through unchanged; any exception from the handler propagates to the
        // caller.
        await _serviceProvider.GetRequiredService<SubscribeToMetadataFileCorrelationsSCH>().Handle(dto, cancellationToken);
    }
}
