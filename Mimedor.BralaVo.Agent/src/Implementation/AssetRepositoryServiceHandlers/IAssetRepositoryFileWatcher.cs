/*
 * Asset-repository watcher contract; its UnsubscribeAll array may contain null elements.
 */
using Mimedor.BralaVo.Agent.Services.FileWatching;

namespace Mimedor.BralaVo.Agent.Implementation.AssetRepositoryServiceHandlers
{
    public interface IAssetRepositoryFileWatcher
    {
        bool Subscribe(string repository);
        FileWatchSubscription?[] UnsubscribeAll();
    }
}
