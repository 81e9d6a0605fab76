/*
 * Declares asynchronous reading and updating of the asset repository list, plus a watch call.
 * UpdateRepositories takes a whole list of AssetRepositoryDTO and returns a list, and each call
 * accepts an optional cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Agent
{
    public interface IAssetRepositoryService
    {
        Task<List<Contracts.AssetRepositoryService.AssetRepositoryDTO>> GetRepositories(CancellationToken cancellationToken = default);
        Task<List<Contracts.AssetRepositoryService.AssetRepositoryDTO>> UpdateRepositories(List<Contracts.AssetRepositoryService.AssetRepositoryDTO> repositories, CancellationToken cancellationToken = default);
        Task WatchRepositories(CancellationToken cancellationToken = default);
    }
}
