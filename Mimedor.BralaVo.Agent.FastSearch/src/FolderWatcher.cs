/*
 * Watches application folders for package file changes and turns a burst of changes into one
 * handler call per changed application. Subscribe stores each id's handler and registers a
 * recursive watch filtered to package file extensions. Each reported change adds the subscription
 * name to a pending set and restarts a shared 500 ms timer. When the timer elapses, the set is
 * drained and each handler is invoked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Services.FileWatching;

namespace Mimedor.BralaVo.Agent.FastSearch;

public class FolderWatcher : FileWatcher
{
    /// <summary>
    /// One debouncer shared by all subscriptions; a burst across several applications invokes
    /// each changed application's handler once the burst ends.
    /// </summary>
    private readonly Debouncer _debouncer;
    private readonly Dictionary<string, Action> _applicationFileRegistry = [];
    private readonly HashSet<string> _pendingApplications = [];

    public FolderWatcher()
    {
        _debouncer = new Debouncer(500); 
    }

    public void Subscribe(string id, string folderPath, Action handle)
    {
        // Dictionary.Add throws on a duplicate id, so each id can be subscribed only once.
        _applicationFileRegistry.Add(id, handle);

        Subscribe(new FileWatchSubscription(
            id,
            WatchCriteria.Directory(
                folderPath,
                includeSubFolders: true,
                matchPatterns: PersistenceMetadata.PackageFileExtensionPatterns,
                notifyFilters: NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite)));
    }

    protected override void RaiseChange(string subscriptionName, string filePath, FileWatchSubscription subscription)
    {
        // Each change restarts the 500 ms timer; once changes stop, every application that changed
        // has its handler run.
        lock (_pendingApplications)
        {
            _pendingApplications.Add(subscription.Name);
        }
        // For example, a change for A at 0 ms and one for B at 300 ms restarts the timer at 300
        // ms, so at 800 ms both handlers run once each.
        _debouncer.Debounce(() =>
        {
            string[] ids;
            lock (_pendingApplications)
            {
                // Copying and then clearing under the lock means changes that arrive while
                // handlers run are queued for the next timer cycle.
                ids = [.. _pendingApplications];
                _pendingApplications.Clear();
            }
            foreach (var id in ids)
            {
                _applicationFileRegistry[id].Invoke();
            }
        });
    }

    private class Debouncer
    {
        private readonly System.Timers.Timer _timer;

        public Debouncer(int milliseconds)
        {
            _timer = new System.Timers.Timer(milliseconds) { AutoReset = false };
            _timer.Elapsed += (s, e) => ActionToDebounce?.Invoke();
        }

        public Action? ActionToDebounce { get; set; }

        public void Debounce(Action action)
        {
            ActionToDebounce = action;
            _timer.Stop();
            _timer.Start();
        }
    }
}
