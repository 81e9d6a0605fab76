/*
 * Declares asynchronous file-watching calls: subscribing to a package, unsubscribing, and
 * subscribing to metadata file correlations. Each takes its own request DTO and an optional
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Agent
{
    public interface IFileWatcherService
    {
        Task SubscribePackage(Contracts.FileWatcherService.SubscribePackageDTO dto, CancellationToken cancellationToken = default);
        Task Unsubscribe(Contracts.FileWatcherService.UnsubscribeDTO dto, CancellationToken cancellationToken = default);
        Task SubscribeToMetadataFileCorrelations(Contracts.FileWatcherService.SubscribeToMetadataFileCorrelationsDTO dto, CancellationToken cancellationToken = default);
    }
}
