/*
 * Contract for a file watcher that holds named FileWatchSubscription entries and can be disabled
 * and re-enabled as a whole.
 */
using Mimedor.BralaVo.Agent.Services.FileWatching;

namespace Mimedor.BralaVo.Agent.FileWatching
{
    public interface IEventPublishingFileWatcher
    {
        bool Subscribe(FileWatchSubscription subscription);
        /// <summary>
        /// The return type is nullable, so callers must handle a null result.
        /// </summary>
        FileWatchSubscription? Unsubscribe(string subscriptionName);
        void Disable();
        void Enable();
        FileWatchSubscription[] UnsubscribeAll();
    }
}
