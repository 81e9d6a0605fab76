/*
 * Implements IAssetRepositoryService by resolving a matching handler from the IServiceProvider on
 * each call and awaiting its Handle method. The cancellation token is passed straight through, and
 * the service holds no state besides the provider.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.AssetRepositoryService;
using Mimedor.BralaVo.Agent.Implementation.AssetRepositoryServiceHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimedor.BralaVo.Agent.Implementation;

public class AssetRepositoryService : IAssetRepositoryService
{
    private readonly IServiceProvider _serviceProvider;

    public AssetRepositoryService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public async Task<List<AssetRepositoryDTO>> GetRepositories(CancellationToken cancellationToken = default)
    {
        return await _serviceProvider.GetRequiredService<GetRepositoriesSCH>().Handle(cancellationToken);
    }

    /// <summary>
    /// Returns the handler's list, which may differ from the list passed in.
    /// </summary>
    public async Task<List<AssetRepositoryDTO>> UpdateRepositories(List<AssetRepositoryDTO> repositories, CancellationToken cancellationToken = default)
    {
        return await _serviceProvider.GetRequiredService<UpdateRepositoriesSCH>().Handle(repositories, cancellationToken);
    }

    /// <summary>
    /// Awaits the handler with only the cancellation token; how long the returned task runs depends
    /// entirely on that handler.
    /// </summary>
    public async Task WatchRepositories(CancellationToken cancellationToken = default)
    {
        await _serviceProvider.GetRequiredService<WatchRepositoriesSCH>().Handle(cancellationToken);
    }
}
