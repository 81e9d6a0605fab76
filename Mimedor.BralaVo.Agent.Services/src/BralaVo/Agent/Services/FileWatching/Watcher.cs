/*
 * Creates one FileSystemWatcher per criterion of a subscription, with that criterion's path,
 * subfolder flag, notify filters and name filters. All four event kinds funnel into Change, which
 * passes the subscription name and normalized path to the callback. Change drops a repeat of the
 * same path within three seconds, and it logs any exception the callback throws instead of letting
 * it escape. Stop switches events off, and Dispose releases the underlying watchers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Agent.Services.FileWatching
{
    public class Watcher : IDisposable
    {
        private readonly List<FileSystemWatcher> _watchers;
        private readonly Action<string, string> _raiseChange;
        /// <summary>
        /// Debounce state shared by every FileSystemWatcher of this subscription, so a repeat is
        /// suppressed whichever criterion reports it.
        /// </summary>
        private DateTime _lastRaised = DateTime.MinValue;
        private string _lastFile = null;

        public Watcher(FileWatchSubscription subscription, Action<string, string> raiseChange)
        {
            _raiseChange = raiseChange;
            Subscription = subscription;
            _watchers = new List<FileSystemWatcher>();

            foreach (var criterion in subscription.Criteria)
            {
                var watcher = new FileSystemWatcher(criterion.Path);

                watcher.IncludeSubdirectories = criterion.IncludeSubFolders;
                watcher.NotifyFilter = criterion.NotifyFilters;
                if (criterion.Filters?.Any() == true)
                {
                    foreach (var filter in criterion.Filters)
                    {
                        watcher.Filters.Add(filter);
                    }
                }

                watcher.Changed += FileChanged;
                watcher.Created += FileCreated;
                watcher.Deleted += FileDeleted;
                watcher.Renamed += FileRenamed;

                // Events are enabled only after the filters and handlers are in place, so no event
                // arrives on a half-configured watcher.
                watcher.EnableRaisingEvents = true;

                _watchers.Add(watcher);
            }
        }

        public FileWatchSubscription Subscription { get; }

        private void Change(string filename)
        {
            // Example: a.txt at 10:00:00 raises the callback, and a.txt again at 10:00:02 is
            // dropped. b.txt at 10:00:02 raises because the name differs, which resets the state,
            // so a.txt at 10:00:03 raises again.
            if (_lastRaised < DateTime.Now.AddSeconds(-3) || _lastFile != filename)
            {
                try
                {
                    // The state is updated before the callback, so the debounce window applies
                    // even when the callback throws.
                    _lastRaised = DateTime.Now;
                    _lastFile = filename;
                    _raiseChange(Subscription.Name, filename);
                }
                catch (Exception e)
                {
                    Log.Failure(e);
                }
            }
        }

        internal void Stop()
        {
            foreach (var watcher in _watchers)
            {
                watcher.EnableRaisingEvents = false;
            }
        }

        private void FileRenamed(object sender, RenamedEventArgs e)
        {
            // All four handlers normalize the path with the same PathHelper options, so Change
            // compares like strings when checking for repeats.
            Change(PathHelper.EnsureUsesForwardSlashPathSeparator(e.FullPath, doEnsureTrailingSlash: true));
        }

        private void FileDeleted(object sender, FileSystemEventArgs e)
        {
            Change(PathHelper.EnsureUsesForwardSlashPathSeparator(e.FullPath, doEnsureTrailingSlash: true));
        }

        private void FileCreated(object sender, FileSystemEventArgs e)
        {
            Change(PathHelper.EnsureUsesForwardSlashPathSeparator(e.FullPath, doEnsureTrailingSlash: true));
        }

        private void FileChanged(object sender, FileSystemEventArgs e)
        {
            Change(PathHelper.EnsureUsesForwardSlashPathSeparator(e.FullPath, doEnsureTrailingSlash: true));
        }

        public void Dispose()
        {
            foreach (var watcher in _watchers)
            {
                watcher.Dispose();
            }
        }
    }
}
