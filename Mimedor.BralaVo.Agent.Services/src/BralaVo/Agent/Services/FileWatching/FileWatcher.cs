/*
 * An abstract base that keeps one Watcher per subscription name and passes each detected change to
 * the subclass through RaiseChange. Subscribe adds a Watcher only for a new name. Unsubscribe
 * stops, disposes and removes one Watcher by name, and UnsubscribeAll does this for every Watcher.
 * All changes to the dictionary happen under _sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimedor.BralaVo.Agent.Services.FileWatching
{
    public abstract class FileWatcher
    {
        private readonly object _sync = new object();
        private Dictionary<string, Watcher> _watchers;

        protected FileWatcher()
        {
            _watchers = new Dictionary<string, Watcher>();
        }

        protected abstract void RaiseChange(string subscriptionName, string filePath,
            FileWatchSubscription subscription);

        public bool Subscribe(FileWatchSubscription subscription)
        {
            // The unlocked check returns false quickly for names already taken. The check is
            // repeated under the lock because another caller may add the same name in between, and
            // Dictionary.Add would throw on the duplicate.
            if (!_watchers.ContainsKey(subscription.Name))
            {
                Console.WriteLine("FileWatcher: Subscribing to " + subscription.Name);
                lock (_sync)
                {
                    if (!_watchers.ContainsKey(subscription.Name))
                    {
                        _watchers.Add(
                            subscription.Name,
                            new Watcher(subscription, (name, file) => { RaiseChange(name, file, subscription); })
                        );

                        return true;
                    }
                }
            }

            return false;
        }

        public FileWatchSubscription Unsubscribe(FileWatchSubscription subscription)
        {
            return Unsubscribe(subscription.Name);
        }

        public FileWatchSubscription Unsubscribe(string subscriptionName)
        {
            if (_watchers.ContainsKey(subscriptionName))
            {
                Console.WriteLine("FileWatcher: Unsubscribing to " + subscriptionName);
                lock (_sync)
                {
                    if (_watchers.ContainsKey(subscriptionName))
                    {
                        var watcher = _watchers[subscriptionName];
                        // Events are switched off before the Watcher is disposed and removed, and
                        // the removed subscription is returned; an unknown name returns null.
                        watcher.Stop();
                        watcher.Dispose();
                        _watchers.Remove(subscriptionName);
                        return watcher.Subscription;
                    }
                }
            }

            return null;
        }

        public FileWatchSubscription[] UnsubscribeAll()
        {
            lock (_sync)
            {
                foreach (var watcher in _watchers)
                {
                    watcher.Value.Stop();
                    watcher.Value.Dispose();
                }

                // The array is taken before Clear empties the dictionary. With no subscriptions it
                // is an empty array.
                var ret = _watchers.Select(x => x.Value.Subscription).ToArray();
                _watchers.Clear();
                return ret;
            }
        }
    }
}
