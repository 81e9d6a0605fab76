/*
 * Caches file existence and text in memory for folders registered through EnableCachingFor or
 * EnableCachingForAndWatch, and passes calls for other paths straight to the underlying file
 * system. Cached entries sit in a tree of DirectoryNode objects under RootNode, and each node
 * records whether a folder watcher covers it. Operating-system change events go as work items onto
 * an unbounded channel, where background tasks read them. Those tasks invalidate the matching
 * entries, and each entry re-reads after a 200 ms debounce, then notifies registered change
 * callbacks if its data changed. The class-wide _lock guards the tree and the watcher lists, while
 * each FileCacheEntry has its own lock for its data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Mimedor.Engine;
using Mimedor.Utils;
using Timer = System.Timers.Timer;
using IFileSystem = Mimedor.Engine.IFileSystem;
using IFileSystemWatcher = Mimedor.Engine.IFileSystemWatcher;

namespace Mimedor.BralaVo.Agent.Persistence
{
    /// <summary>
    /// Only paths at or below a folder that has a folder watcher are served from the cache; lookups
    /// for any other path fall through to _underlyingFileSystem.
    /// </summary>
    public class CachingFileSystem : IFileSystem
    {
        /// <summary>
        /// Root of the cache tree, with an empty path; its children are the first path segments
        /// (for example "C:" on Windows, or an empty segment for a leading "/").
        /// </summary>
        protected DirectoryNode RootNode { get; } = new(string.Empty, isWatched: false);
        private readonly IFileSystem _underlyingFileSystem;
        /// <summary>
        /// Builds the folder watcher for a newly cached path; the default creates a FolderWatcher.
        /// </summary>
        private readonly Func<string, CachingFileSystem, IFolderWatcher> _folderWatcherFactory;

        /// <summary>
        /// Holds one watcher per outermost cached folder: a watcher whose folder lies inside a
        /// newer one's is disposed and removed in EnableCachingForCore.
        /// </summary>
        private readonly List<IFolderWatcher> _folderWatchers = [];
        /// <summary>
        /// Holds callback handles from EnableCachingForAndWatch; DisableCachingFor keeps their
        /// paths cached even when no identifier refers to them.
        /// </summary>
        private readonly List<FileSystemWatcherImplementation> _fileSystemWatchers = [];
        /// <summary>
        /// Guards the directory tree, both watcher lists and the identifier map; the default lock
        /// policy does not allow recursion, which is why inner helpers take a useLock flag.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new();
        private readonly Channel<Func<Task>> _channel;
        /// <summary>
        /// Counts work items that were queued but have not finished; it goes up in Enqueue and down
        /// after each item runs, even when the item throws.
        /// </summary>
        private int _pendingChannelTasks;
        /// <summary>
        /// Maps each identifier to the normalized, trailing-separator-trimmed path it enabled, so
        /// DisableCachingFor can find that path again.
        /// </summary>
        private readonly Dictionary<string, string> _cachedFoldersByUniqueIdentifier = new();

        /// <summary>
        /// Quiet period used both for an entry's refresh after invalidation and for notifications
        /// about paths that have no cache entry.
        /// </summary>
        protected static readonly TimeSpan DebounceTimeSpan = TimeSpan.FromMilliseconds(200);
        /// <summary>
        /// Keeps one pending timer per uncached path, so a burst of events for that path gives one
        /// notification 200 ms after the last event.
        /// </summary>
        private readonly Dictionary<string, Timer> _debouncers = new();
        private readonly Lock _debouncersLock = new();

        public CachingFileSystem()
            : this(null, null)
        {
        }

        /// <summary>
        /// Either argument may be null to get the real file system or the default FolderWatcher
        /// factory.
        /// </summary>
        protected CachingFileSystem(IFileSystem underlyingFileSystem, Func<string, CachingFileSystem, IFolderWatcher> folderWatcherFactory)
        {
            _underlyingFileSystem = underlyingFileSystem ?? new RealFileSystem();
            _folderWatcherFactory = folderWatcherFactory ?? ((path, cachingFileSystem) => new FolderWatcher(path, cachingFileSystem));
            _channel = Channel.CreateUnbounded<Func<Task>>(new UnboundedChannelOptions { SingleWriter = false, SingleReader = false });
            // Starts ceil(ProcessorCount / 2) workers, for example 4 on 8 processors or 2 on 3
            // processors; all of them read the same channel, so queued items may run concurrently
            // and out of order.
            for (var i = 0; i < Math.Ceiling(Environment.ProcessorCount / 2D); i++)
            {
	            Task.Factory.StartNew(async () =>
	            {
		            while (true)
		            {
			            // Drains every item that is ready before it waits asynchronously for more.
			            while (_channel.Reader.TryRead(out var func))
			            {
				            try
				            {
					            await func();
				            }
				            catch (Exception e)
				            {
					            Mimedor.Utils.Logging.Log.Failure(e);
				            }
				            finally
				            {
					            // Decrements in finally so a failing item still counts as done.
					            Interlocked.Decrement(ref _pendingChannelTasks);
				            }
			            }

			            // The loop ends only when WaitToReadAsync returns false, which means the
			            // channel was completed and is empty.
			            if (!await _channel.Reader.WaitToReadAsync())
			            {
				            break;
			            }
		            }
	            }, TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>
        /// Drops the path registered under the identifier, and stops its watcher if no other
        /// identifier or watch callback still needs that exact path; an unknown identifier does
        /// nothing.
        /// </summary>
        public void DisableCachingFor(string uniqueIdentifier)
        {
            _lock.EnterWriteLock();
            try
            {
                if (!_cachedFoldersByUniqueIdentifier.Remove(uniqueIdentifier, out var path))
                {
                    return;
                }

                // Collects every path that must stay cached after the removal: the paths of the
                // other identifiers plus the paths of the watch callbacks.
                var excludePaths = _cachedFoldersByUniqueIdentifier.Values.Union(_fileSystemWatchers.Select(x => x.Path)).ToHashSet();

                // Finds a watcher for exactly this path; if a broader watcher covered the path,
                // none was created for it and nothing is torn down.
                var toRemove = _folderWatchers.SingleOrDefault(x => string.Equals(x.Path, path, FileSystem.StringComparison));

                if (toRemove == null || excludePaths.Contains(path))
                {
                    return;
                }

                // Re-adds each path that is still needed, with the departing watcher ignored, so
                // folders it alone covered get their own watcher; for example, if identifiers
                // covered C:\a and C:\a\b and C:\a is disabled, a watcher for C:\a\b is created.
                foreach (var excludePath in excludePaths)
                {
                    EnableCachingForCore(excludePath, toRemove);
                }

                toRemove.Dispose();
                _folderWatchers.Remove(toRemove);
                // Re-marks the tree and drops cached files that are no longer under any watcher.
                UpdateDirectoryNodesOnWatcherChange();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Under a watched folder the delete goes through the cache entry, which updates its cached
        /// state and notifies callbacks; elsewhere it goes straight to disk.
        /// </summary>
        public void Delete(string path)
        {
            path = NormalizePath(path);

            // With createIfNotFound true, directory nodes along the path are added to the tree
            // even when the lookup then fails because the folder is unwatched.
            if (TryGetFileEntry(path, true, true, out var entry))
            {
                entry.Delete();
                return;
            }

            Log($"MISS ENTRY (Delete): {path}");
            _underlyingFileSystem.Delete(path);
        }

        /// <summary>
        /// Trims a trailing separator so "C:\a\" and "C:\a" name the same folder; a
        /// uniqueIdentifier that is already registered makes Dictionary.Add throw before any
        /// watcher is created.
        /// </summary>
        public void EnableCachingFor(string path, string uniqueIdentifier = null)
        {
            path = NormalizePath(path).TrimEnd(Path.DirectorySeparatorChar);

            _lock.EnterWriteLock();
            try
            {
                if (uniqueIdentifier != null)
                {
                    _cachedFoldersByUniqueIdentifier.Add(uniqueIdentifier, path);
                }

                EnableCachingForCore(path, null);
                UpdateDirectoryNodesOnWatcherChange();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Bypasses the cache, so cached entries for either path change only through later watcher
        /// events.
        /// </summary>
        public void Move(string sourceFileName, string destFileName, bool overwrite)
        {
            _underlyingFileSystem.Move(sourceFileName, destFileName, overwrite);
        }

        /// <summary>
        /// Caching stays enabled after the returned handle is disposed; disposing only unregisters
        /// the callback.
        /// </summary>
        public IFileSystemWatcher EnableCachingForAndWatch(string path, Action<string> onChanged)
        {
            path = NormalizePath(path).TrimEnd(Path.DirectorySeparatorChar);

            _lock.EnterWriteLock();
            try
            {
                EnableCachingForCore(path, null);
                UpdateDirectoryNodesOnWatcherChange();

                var watcher = new FileSystemWatcherImplementation(path, onChanged, this);
                _fileSystemWatchers.Add(watcher);

                return watcher;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// A null path gives false without checking the disk.
        /// </summary>
        public bool Exists(string path)
        {
            if (path == null)
            {
                return false;
            }

            path = NormalizePath(path);

            if (TryGetFileEntry(path, true, true, out var entry))
            {
                return entry.Exists();
            }

            Log($"MISS ENTRY (Exists): {path}");
            return _underlyingFileSystem.Exists(path);
        }

        /// <summary>
        /// Turns CRLF and CR into LF before splitting, so "a\r\nb\n" gives "a", "b" and a final
        /// empty string.
        /// </summary>
        public string[] ReadAllLines(string path)
        {
            return ReadAllText(path).ReplaceLineEndings("\n").Split('\n');
        }

        public string ReadAllText(string path)
        {
            path = NormalizePath(path);

            if (TryGetFileEntry(path, true, true, out var entry))
            {
                return entry.ReadAllText();
            }

            Log($"MISS ENTRY (ReadAllText): {path}");
            return _underlyingFileSystem.ReadAllText(path);
        }

        /// <summary>
        /// Under a watched folder the write goes through the cache entry, which skips the disk
        /// write if the content matches the fresh cached content.
        /// </summary>
        public void WriteAllText(string path, string contents)
        {
            path = NormalizePath(path);

            if (TryGetFileEntry(path, true, true, out var entry))
            {
                entry.WriteAllText(path, contents);
                return;
            }

            Log($"MISS ENTRY (WriteAllText): {path}");
            _underlyingFileSystem.WriteAllText(path, contents);
        }

        /// <summary>
        /// Runs on a channel worker with the raw path from the watcher event and never creates
        /// entries; a Deleted change invalidates without a refresh, any other change schedules a
        /// debounced refresh.
        /// </summary>
        protected void OnFileChanged(string path, WatcherChangeTypes watcherChangeTypes)
        {
            if (TryGetFileEntry(path, true, false, out var entry))
            {
                entry.Invalidate(watcherChangeTypes != WatcherChangeTypes.Deleted, "OnFileChanged");
                return;
            }

            // From here on the path has no cache entry, so the callbacks are told about it
            // directly, but only after the debounce period has passed.
            Log($"MISS ENTRY (OnFileChanged): {path}");

            var debounceTimer = new Timer(DebounceTimeSpan)
            {
                AutoReset = false
            };
            debounceTimer.Elapsed += (source, _) =>
            {
                debounceTimer.Dispose();
                if (source != debounceTimer)
                {
                    return;
                }

                // Drops the bookkeeping for this path before the callbacks run, so an event
                // arriving during notification starts a fresh timer.
                using (_debouncersLock.EnterScope())
                {
                    _debouncers.Remove(path);
                }

                NotifyWatchersOfChange(path);
            };
            debounceTimer.Start();

            using (_debouncersLock.EnterScope())
            {
                // Stops and disposes a timer still pending for the same path, so only the newest
                // event leads to a notification.
                if (_debouncers.TryGetValue(path, out var existing))
                {
                    existing.Stop();
                    existing.Dispose();
                }

                _debouncers[path] = debounceTimer;
            }
        }

        /// <summary>
        /// The caller holds the write lock. The method adds a watcher for path unless one already
        /// covers it, then disposes any watchers inside the new path; toIgnore is treated as absent
        /// on both sides.
        /// </summary>
        private void EnableCachingForCore(string path, IFolderWatcher toIgnore)
        {
            // The prefix test compares whole path segments, so "C:\ab" is not covered by a watcher
            // on "C:\a".
            if (_folderWatchers.Any(existing => !ReferenceEquals(toIgnore, existing) && IsAtOrBelow(path, existing.Path, false, CultureInfo.CurrentCulture)))
            {
                return;
            }

            // The new watcher goes last in the list, which the loop below relies on.
            _folderWatchers.Add(_folderWatcherFactory(path, this));
            // Creates the directory nodes for the folder without locking, since the caller already
            // holds the write lock.
            TryGetDirectoryNode(path.Split(Path.DirectorySeparatorChar), true, false, false, out _);

            // Starts at Count - 2 to skip the watcher just added, and walks backwards so RemoveAt
            // does not shift indexes that have not been visited yet.
            for (var i = _folderWatchers.Count - 2; i >= 0; i--)
            {
                var existing = _folderWatchers[i];
                if (!ReferenceEquals(toIgnore, existing) && IsAtOrBelow(existing.Path, path, false, CultureInfo.CurrentCulture))
                {
                    existing.Dispose();
                    _folderWatchers.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Converts both separator kinds to the platform's own and resolves the result with
        /// Path.GetFullPath, so on Windows "C:/a/../b.txt" becomes "C:\b.txt"; relative paths
        /// resolve against the current directory.
        /// </summary>
        [return: NotNullIfNotNull(nameof(path))]
        protected internal static string NormalizePath(string path)
        {
            if (path == null)
            {
                return null;
            }

            path = Path.DirectorySeparatorChar == '/'
                ? path.Replace('\\', '/')
                : path.Replace('/', '\\');
            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Removes only the callback handle; the folder watcher and cached data for its path
        /// remain.
        /// </summary>
        private void RemoveWatcher(FileSystemWatcherImplementation fileSystemWatcher)
        {
            _lock.EnterWriteLock();
            try
            {
                _fileSystemWatchers.Remove(fileSystemWatcher);
                // Called under the write lock because it rewrites the watched flags of the whole
                // tree.
                UpdateDirectoryNodesOnWatcherChange();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Looks up the entry for a file path, adding the missing directory nodes and the entry
        /// when createIfNotFound is set. It returns false if a node is missing and creation is off,
        /// or if mustBeWatched is set and no folder on the path is watched.
        /// </summary>
        private bool TryGetFileEntry(string path, bool mustBeWatched, bool createIfNotFound, [NotNullWhen(true)] out FileCacheEntry entry)
        {
            // The upgradeable read lock lets plain lookups run without exclusive access, and it
            // can be raised to the write lock just for inserts.
            _lock.EnterUpgradeableReadLock();
            try
            {
                // Accepts both separators; the last segment is the file name and the rest name the
                // directories.
                var pathParts = path.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, '/');
                var fileName = pathParts[^1];

                if (!TryGetDirectoryNode(pathParts.Take(pathParts.Length - 1), createIfNotFound, mustBeWatched, true, out var directoryNode))
                {
                    entry = null;
                    return false;
                }

                if (!directoryNode.Files.TryGetValue(fileName, out entry))
                {
                    if (!createIfNotFound)
                    {
                        entry = null;
                        return false;
                    }

                    // Only the insertion into the directory node's file map needs exclusive
                    // access.
                    _lock.EnterWriteLock();
                    try
                    {
                        entry = new FileCacheEntry(path, this);
                        directoryNode.Files[fileName] = entry;
                    }
                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                }


                return true;
            }
            finally
            {
                _lock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Walks from RootNode one segment at a time, building each node's path by joining segments
        /// with the platform separator. A path counts as watched if any node on the walk is
        /// watched, and a new node inherits that flag. Set useLock to false when the caller already
        /// holds the write lock.
        /// </summary>
        private bool TryGetDirectoryNode(IEnumerable<string> parts, bool createIfNotFound, bool mustBeWatched, bool useLock, [NotNullWhen(true)] out DirectoryNode entry)
        {
            var current = RootNode;
            string currentPath = null;
            var isWatched = current.IsWatched;

            foreach (var part in parts)
            {
                // The first segment is used as-is, so a leading "C:" yields node paths "C:",
                // "C:\a", and so on.
                currentPath = currentPath != null ? $"{currentPath}{Path.DirectorySeparatorChar}{part}" : part;
                if (!current.Directories.TryGetValue(part, out var directory))
                {
                    if (!createIfNotFound)
                    {
                        entry = null;
                        return false;
                    }

                    if (useLock)
                    {
                        _lock.EnterWriteLock();
                    }

                    try
                    {
                        directory = new DirectoryNode(currentPath, isWatched);
                        current.Directories[part] = directory;
                    }
                    finally
                    {
                        if (useLock)
                        {
                            _lock.ExitWriteLock();
                        }
                    }
                }

                current = directory;
                // One watched ancestor is enough to make everything below it watched.
                isWatched |= current.IsWatched;
            }

            if (mustBeWatched && !isWatched)
            {
                entry = null;
                return false;
            }

            entry = current;
            return true;
        }

        /// <summary>
        /// The caller holds the write lock. Every node is reset to unwatched and the tree is walked
        /// again. Subtrees under a watcher are marked watched and keep their entries, while any
        /// other node visited loses its cached files, so stale data is never served once watching
        /// stops.
        /// </summary>
        private void UpdateDirectoryNodesOnWatcherChange()
        {
            // start by making everything look not watched 
            RootNode.SetIsWatchedRecursively(false);

            var populateStack = new Stack<DirectoryNode>();
            populateStack.Push(RootNode);

            while (populateStack.TryPop(out var node))
            {
                // The root's empty path never matches, because "\" does not start with "C:\a\".
                if (_folderWatchers.Any(x => IsAtOrBelow(node.Path, x.Path, FileSystem.IgnoreCase, CultureInfo.InvariantCulture)))
                {
                    // all children will also be watched, so we don't need to go further down the tree
                    node.SetIsWatchedRecursively(true);
                    continue;
                }

                // Cached entries for unwatched folders are dropped; the directory nodes themselves
                // stay.
                node.Files.Clear();
                foreach (var directoryNode in node.Directories.Values)
                {
                    populateStack.Push(directoryNode);
                }
            }
        }

        /// <summary>
        /// Marks every cached entry under the folder stale and schedules refreshes; FolderWatcher
        /// calls it when it reports an error.
        /// </summary>
        private void InvalidateAll(string path, string reason)
        {
            _lock.EnterWriteLock();
            try
            {
                if (!TryGetDirectoryNode(path.Split(Path.DirectorySeparatorChar, Path.DirectorySeparatorChar, '/'), true, false, true,
                        out var entry))
                {
                    return;
                }

                // Files directly in this node and in all folders below it are invalidated.
                entry.InvalidateRecursively(reason);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Whether path is folder itself or lies below it, compared by whole path segments.
        /// </summary>
        private static bool IsAtOrBelow(string path, string folder, bool ignoreCase, CultureInfo culture) =>
            (path + Path.DirectorySeparatorChar).StartsWith(folder + Path.DirectorySeparatorChar, ignoreCase, culture);

        /// <summary>
        /// Calls each registered callback whose folder contains the changed path; with a callback
        /// on "C:\a", a change to "C:\a\b\c.txt" matches, while one on "C:\ab" does not.
        /// </summary>
        private void NotifyWatchersOfChange(string path)
        {
            foreach (var fileSystemWatcher in _fileSystemWatchers)
            {
                if (IsAtOrBelow(path, fileSystemWatcher.Path, FileSystem.IgnoreCase, CultureInfo.InvariantCulture))
                {
                    fileSystemWatcher.OnChange(path);
                }
            }
        }

        private void Enqueue(Func<Task> func)
        {
            // If we allow unbounded channels, this function will never block. We should
            // consciously add a bounded behaviour model if we need to. 
            Interlocked.Increment(ref _pendingChannelTasks);
            // The increment comes before the write, so a worker can never decrement the count
            // below zero for this item.
            _channel.Writer.WriteAsync(func);
        }

        private void Log(string message)
        {
        }

        /// <summary>
        /// Key lookups in both maps use FileSystem.StringComparer, the same comparer used for path
        /// matching elsewhere.
        /// </summary>
        protected internal class DirectoryNode(string path, bool isWatched)
        {
            public Dictionary<string, DirectoryNode> Directories { get; } = new(FileSystem.StringComparer);
            public Dictionary<string, FileCacheEntry> Files { get; } = new(FileSystem.StringComparer);
            public bool IsWatched { get; private set; } = isWatched;
            public string Path { get; } = path;

            /// <summary>
            /// Yields every descendant lazily in pre-order: each child comes before that child's
            /// own subtree.
            /// </summary>
            public IEnumerable<DirectoryNode> GetDirectoriesRecursive()
            {
                foreach (var directory in Directories.Values)
                {
                    yield return directory;

                    foreach (var childDirectory in directory.GetDirectoriesRecursive())
                    {
                        yield return childDirectory;
                    }
                }
            }

            /// <summary>
            /// Sets this node and every descendant to the same flag.
            /// </summary>
            public void SetIsWatchedRecursively(bool isWatched)
            {
                IsWatched = isWatched;
                foreach (var node in Directories.Values)
                {
                    node.SetIsWatchedRecursively(isWatched);
                }
            }

            /// <summary>
            /// Uses an explicit stack instead of recursion; each entry is invalidated with a
            /// refresh requested.
            /// </summary>
            public void InvalidateRecursively(string reason)
            {
                var populateStack = new Stack<DirectoryNode>();
                populateStack.Push(this);

                while (populateStack.TryPop(out var node))
                {
                    foreach (var fileCacheEntry in node.Files.Values)
                    {
                        fileCacheEntry.Invalidate(true, reason);
                    }

                    foreach (var directoryNode in node.Directories.Values)
                    {
                        populateStack.Push(directoryNode);
                    }
                }
            }
        }

        /// <summary>
        /// Caches one file's existence and text, each with its own staleness flag; a null _exists
        /// means existence has never been learned. Its lock is separate from the file system's
        /// lock.
        /// </summary>
        protected internal class FileCacheEntry(string path, CachingFileSystem cachingFileSystem)
        {
            private readonly string _path = path;
            private readonly CachingFileSystem _cachingFileSystem = cachingFileSystem;
            private readonly ReaderWriterLockSlim _lock = new();

            private string _content = null;
            private bool _contentInvalidated = true;
            private bool? _exists = null;
            private bool _existsInvalidated = true;
            /// <summary>
            /// The refresh scheduled by the latest invalidation; any read, write or new
            /// invalidation that sets fresh data first cancels it.
            /// </summary>
            private Timer _debounceTimer;

            /// <summary>
            /// Returns cached text when both existence and content are fresh. Otherwise it takes
            /// the write lock, uses cached existence if that is fresh and asks the disk if not,
            /// records a missing file and throws, or re-reads stale content with retries.
            /// </summary>
            public string ReadAllText()
            {
                _lock.EnterUpgradeableReadLock();
                try
                {
                    if (!_existsInvalidated)
                    {
                        if (_exists == false)
                        {
                            throw new FileNotFoundException("Unable to find the specified file", _path);
                        }

                        if (!_contentInvalidated)
                        {
                            if (_content == null)
                            {
                                throw new Exception("_content is null");
                            }

                            Log($"HIT (ReadAllText): {_path}");
                            return _content;
                        }
                    }

                    Log($"MISS (ReadAllText): {_path}");

                    _lock.EnterWriteLock();
                    try
                    {
                        EnsureDebounceCleared();
                        // Fresh cached existence saves a disk check when only the content is
                        // stale.
                        var exists = !_existsInvalidated && _exists.HasValue ? _exists.Value : _cachingFileSystem._underlyingFileSystem.Exists(_path);

                        if (!exists)
                        {
                            UpdateDataAndNotify(false, null, false, "ReadAllText (!exists)");
                            // Data marks the exception as raised by this read path, apart from the
                            // cached-miss throw above.
                            throw new FileNotFoundException("Unable to find the specified file", _path)
                            {
                                Data = { ["CachingFileSystemSource"] = "ReadAllText" }
                            };
                        }

                        var content = _contentInvalidated
                            ? WithRetries(() => _cachingFileSystem._underlyingFileSystem.ReadAllText(_path))
                            : _content ?? throw new Exception("_content is null");

                        // Storing the text can notify callbacks if it differs from what was cached
                        // before.
                        UpdateDataAndNotify(true, content, false, "ReadAllText (exists)");
                        return content;
                    }
                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                }
                finally
                {
                    _lock.ExitUpgradeableReadLock();
                }
            }

            /// <summary>
            /// Cancels any pending refresh first, so a delayed re-read cannot replace the content
            /// just written.
            /// </summary>
            public void WriteAllText(string fullPath, string content)
            {
                _lock.EnterWriteLock();
                try
                {
                    EnsureDebounceCleared();
                    // allowCommit true: the content is written to disk only if it differs from
                    // what is cached, the cache is stale, or existence changes.
                    UpdateDataAndNotify(true, content, true, "WriteAllText");
                }
                finally
                {
                    _lock.ExitWriteLock();
                }
            }

            /// <summary>
            /// With allowCommit set, the file is deleted on disk unless it is already cached as
            /// non-existent. Callbacks are then notified after the entry lock is released.
            /// </summary>
            public void Delete()
            {
                _lock.EnterWriteLock();
                try
                {
                    UpdateDataAndNotify(false, null, true, "Delete");
                }
                finally
                {
                    _lock.ExitWriteLock();
                }

                _cachingFileSystem.NotifyWatchersOfChange(_path);
            }

            /// <summary>
            /// On a miss, only existence is checked and stored; the cached content and its flag
            /// stay as they were.
            /// </summary>
            public bool Exists()
            {
                _lock.EnterUpgradeableReadLock();
                try
                {
                    if (!_existsInvalidated)
                    {
                        if (!_exists.HasValue)
                        {
                            throw new Exception("_exists is null");
                        }

                        Log($"HIT (Exists): {_path}");
                        return _exists.Value;
                    }

                    Log($"MISS (Exists): {_path}");

                    _lock.EnterWriteLock();
                    try
                    {
                        var exists = _cachingFileSystem._underlyingFileSystem.Exists(_path);
                        UpdateDataAndNotify(exists, null, false, "Exists");
                        return exists;
                    }
                    finally
                    {
                        _lock.ExitWriteLock();
                    }
                }
                finally
                {
                    _lock.ExitUpgradeableReadLock();
                }
            }

            /// <summary>
            /// Marks both values stale. When enqueueRefresh is set and something was cached before,
            /// a re-read is scheduled for 200 ms later, and the timer is replaced on each call, so
            /// a burst of changes leads to a single read.
            /// </summary>
            public void Invalidate(bool enqueueRefresh, string reason)
            {
                Log($"(Invalidate, {reason}): {_path}");

                _lock.EnterWriteLock();
                try
                {
                    EnsureDebounceCleared();

                    _contentInvalidated = true;
                    _existsInvalidated = true;

                    // Deletions pass enqueueRefresh false, and an entry that has never been read
                    // has nothing worth refreshing.
                    if (!enqueueRefresh || (_exists == null && _content == null))
                    {
                        // nothing to refresh
                        return;
                    }

                    // Debounce the read using a timer

                    var debounceTimer = new Timer(DebounceTimeSpan)
                    {
                        AutoReset = false
                    };

                    debounceTimer.Elapsed += (_, _) =>
                    {
                        _lock.EnterUpgradeableReadLock();
                        try
                        {
                            // Skips the work if a read or write already made the data fresh again.
                            if (_existsInvalidated || _contentInvalidated)
                            {
                                _lock.EnterWriteLock();
                                try
                                {
                                    // A later invalidation replaced this timer, or another call
                                    // cleared it, so this run disposes itself and does nothing.
                                    if (!ReferenceEquals(debounceTimer, _debounceTimer))
                                    {
                                        debounceTimer.Stop();
                                        debounceTimer.Dispose();
                                        return;
                                    }

                                    EnsureDebounceCleared();
                                    if (!_cachingFileSystem._underlyingFileSystem.Exists(_path) || _content == null)
                                    {
                                        UpdateDataAndNotify(false, null, false, "WatcherChange (!exists || _content == null)");
                                        return;
                                    }

                                    // Re-reads with retries; storing the new text notifies
                                    // callbacks only if it differs.
                                    var newContent = WithRetries(() => _cachingFileSystem._underlyingFileSystem.ReadAllText(_path));
                                    UpdateDataAndNotify(true, newContent, false, "WatcherChange (exists)");
                                }
                                finally
                                {
                                    _lock.ExitWriteLock();
                                }
                            }
                        }
                        finally
                        {
                            _lock.ExitUpgradeableReadLock();
                        }
                    };
                    _debounceTimer = debounceTimer;
                    _debounceTimer.Start();
                }
                finally
                {
                    _lock.ExitWriteLock();
                }
            }

            /// <summary>
            /// Stops and releases the pending refresh; calling it when none is pending does
            /// nothing.
            /// </summary>
            private void EnsureDebounceCleared()
            {
                if (_debounceTimer == null)
                {
                    return;
                }

                _debounceTimer.Stop();
                _debounceTimer.Dispose();
                _debounceTimer = null;
            }

            /// <summary>
            /// The caller holds the entry's write lock. The disk is written only with allowCommit
            /// set and when the request differs from fresh cached state. Callbacks are notified
            /// only when both values were known and one of them changes.
            /// </summary>
            private void UpdateDataAndNotify(bool exists, string content, bool allowCommit, string source)
            {
                if (content != null && !exists)
                {
                    throw new InvalidOperationException("Tried to set content to a non-null value when exists is false");
                }

                // Callers that may not write can record non-existence only when the disk agrees.
                if (!allowCommit && !exists && _cachingFileSystem._underlyingFileSystem.Exists(_path))
                {
                    throw new InvalidOperationException("Assertion failure: !exists on !allowCommit, but underlying check returned true");
                }

                // For example, with fresh content "a", writing "a" changes nothing and returns
                // early, while writing "b" writes the file and notifies callbacks.
                var writeToDisk = (allowCommit && (_existsInvalidated || _exists != exists || (content != null && (_contentInvalidated || _content != content))));
                // The first time data is stored nothing was known before, so that first read
                // raises no notification.
                var raiseFileSystemChangedEvents = _exists != null && _content != null && (_exists != exists || (content != null && _content != content));

                _exists = exists;
                _existsInvalidated = false;
                // Passing null content leaves the earlier content and its staleness flag
                // unchanged.
                if (content != null)
                {
                    _content = content;
                    _contentInvalidated = false;
                }

                if (!writeToDisk && !raiseFileSystemChangedEvents)
                {
                    Log($"HIT (SetContent, {source}, changed): {_path}");
                    return;
                }

                Log($"MISS (SetContent, {source}, changed): {_path}");

                if (writeToDisk)
                {
                    if (!exists)
                    {
                        _cachingFileSystem._underlyingFileSystem.Delete(_path);
                    }
                    else
                    {
                        if (content == null)
                        {
                            throw new InvalidOperationException("content is null");
                        }

                        // Writes to "<path>.tmp" and then moves that file over the target, so the
                        // target is replaced in one step instead of being rewritten in place.
                        var tmpPath = _path + ".tmp";
                        _cachingFileSystem._underlyingFileSystem.WriteAllText(tmpPath, content);
                        _cachingFileSystem._underlyingFileSystem.Move(tmpPath, _path, overwrite: true);
                    }
                }

                if (raiseFileSystemChangedEvents)
                {
                    // The notification runs later on a channel worker, after this entry's lock has
                    // been released.
                    _cachingFileSystem.Enqueue(async () =>
                    {
                        _cachingFileSystem.NotifyWatchersOfChange(_path);
                    });
                }
            }

            private void Log(string message)
            {
                _cachingFileSystem.Log(message);
            }

            /// <summary>
            /// Makes up to 10 attempts with 100 ms pauses between them, at most 900 ms of sleeping,
            /// and rethrows the tenth failure.
            /// </summary>
            private static T WithRetries<T>(Func<T> func)
            {
                var retries = 0;
                while (true)
                {
                    try
                    {
                        return func();
                    }
                    catch (Exception)
                    {
                        if (++retries < 10)
                        {
                            Thread.Sleep(100);
                            continue;
                        }

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// The handle returned by EnableCachingForAndWatch: setting EnableRaisingEvents to false
        /// mutes the callback without removing it, and Dispose removes it.
        /// </summary>
        internal class FileSystemWatcherImplementation : IFileSystemWatcher
        {
            public bool EnableRaisingEvents { get; set; } = true;
            private readonly Action<string> _onChange;
            private readonly CachingFileSystem _cachingFileSystem;

            public FileSystemWatcherImplementation(string path, Action<string> onChange, CachingFileSystem cachingFileSystem)
            {
                Path = path;
                _onChange = onChange;
                _cachingFileSystem = cachingFileSystem;
                cachingFileSystem.Log($"Created folder watcher for {path}");
            }

            public string Path { get; }

            public void OnChange(string path)
            {
                if (!EnableRaisingEvents)
                    return;
                _onChange(path);
            }

            public void Dispose()
            {
                _cachingFileSystem.RemoveWatcher(this);
            }
        }

        /// <summary>
        /// Watches one folder and its subfolders using four operating-system watchers, one per
        /// event kind, each with a 64 KiB buffer; every event is queued on the channel rather than
        /// handled on the watcher's thread.
        /// </summary>
        internal class FolderWatcher : IFolderWatcher
        {
            private readonly CachingFileSystem _cachingFileSystem;

            private readonly System.IO.FileSystemWatcher[] _fileSystemWatchers;

            public FolderWatcher(string path, CachingFileSystem cachingFileSystem)
            {
                Path = path;
                _cachingFileSystem = cachingFileSystem;

                _fileSystemWatchers = new System.IO.FileSystemWatcher[4];
                for (var i = 0; i < _fileSystemWatchers.Length; i++)
                {
                    var fileSystemWatcher = new System.IO.FileSystemWatcher(path)
                    {
                        InternalBufferSize = 0x10000,
                        EnableRaisingEvents = true,
                        IncludeSubdirectories = true
                    };
                    _fileSystemWatchers[i] = fileSystemWatcher;
                    fileSystemWatcher.Error += FileSystemWatcherOnError;
                }

                _fileSystemWatchers[0].Changed += FileSystemEventHandler;
                _fileSystemWatchers[1].Created += FileSystemEventHandler;
                _fileSystemWatchers[2].Deleted += FileSystemEventHandler;
                _fileSystemWatchers[3].Renamed += RenamedEventHandler;
            }

            private void FileSystemWatcherOnError(object sender, ErrorEventArgs e)
            {
                //the user is responsible for all file system events for a given path handled by us, so we invalidate all.
                var logOutput = $"File system watcher error for path \"{Path}\" (can be due to massive file system changes), invalidating all cached files.{Environment.NewLine}{Environment.NewLine}{e.GetException()}";
                Mimedor.Utils.Logging.Log.Debug(logOutput);
                _cachingFileSystem.Log(logOutput);
                // Invalidates every entry under the folder, because events may have been lost.
                _cachingFileSystem.InvalidateAll(Path, "FileSystemWatcherOnError");
            }

            public string Path { get; }

            private void FileSystemEventHandler(object sender, FileSystemEventArgs args)
            {
                // Only queues the change; OnFileChanged runs later on a worker with the event's
                // full path.
                _cachingFileSystem.Enqueue(async () => { _cachingFileSystem.OnFileChanged(args.FullPath, args.ChangeType); });
            }

            private void RenamedEventHandler(object sender, RenamedEventArgs args)
            {
                // A rename is handled as a deletion of the old path and then a change to the new
                // path, in that order, within a single work item.
                _cachingFileSystem.Enqueue(async () =>
                {
                    _cachingFileSystem.OnFileChanged(args.OldFullPath, WatcherChangeTypes.Deleted);
                    _cachingFileSystem.OnFileChanged(args.FullPath, WatcherChangeTypes.Changed);
                });
            }

            /// <summary>
            /// Unsubscribes the handlers before disposing the watchers; items already on the
            /// channel still run.
            /// </summary>
            public void Dispose()
            {
                _fileSystemWatchers[0].Changed -= FileSystemEventHandler;
                _fileSystemWatchers[1].Created -= FileSystemEventHandler;
                _fileSystemWatchers[2].Deleted -= FileSystemEventHandler;
                _fileSystemWatchers[3].Renamed -= RenamedEventHandler;

                foreach (var fileSystemWatcher in _fileSystemWatchers)
                {
                    fileSystemWatcher.Dispose();
                }

                _cachingFileSystem.Log($"Disposed folder watcher for {Path}");
            }
        }

        /// <summary>
        /// Path is matched against cached folders; Dispose stops the watching.
        /// </summary>
        protected internal interface IFolderWatcher : IDisposable
        {
            string Path { get; }
        }
    }
}
