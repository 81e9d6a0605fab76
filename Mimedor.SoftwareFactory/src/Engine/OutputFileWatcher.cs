/*
 * Routes file-system change events for watched folders to per-file callbacks. WatchFile registers,
 * under full paths, one callback for an output file's target path and one for its staged path.
 * WatchFolder starts a folder watcher whose events go to OnChanged, which looks up the changed
 * path's handler and calls it unless watching is off for everything or for that path. A change
 * reaches a handler only when its folder is watched and its path is registered, in either order.
 * Disable and Dispose drop every folder watcher and leave the instance off for good.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Mimedor.Engine;
using Mimedor.SoftwareFactory.Engine.ChangeManagement;

namespace Mimedor.SoftwareFactory.Engine;

/// <summary>
/// Watches folders through the file system and calls back when a watched output file, or its
/// staged copy, changes on disk. Paths are compared as full paths.
/// </summary>
internal class OutputFileWatcher : IOutputFileWatcher
{
    /// <summary>
    /// Paths match case-insensitively on Windows and exactly elsewhere, so on Windows "C:\Out\A.cs"
    /// and "c:\out\a.cs" share one handler.
    /// </summary>
    private static readonly StringComparer PathComparer = OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;

    private readonly IFileSystem _fileSystem;
    private readonly List<IFileSystemWatcher> _folderWatchers = new();
    /// <summary>
    /// Keyed by full path; registering the same path again replaces the earlier handler.
    /// </summary>
    private readonly ConcurrentDictionary<string, Action<string>> _handlersByPath = new(PathComparer);
    /// <summary>
    /// Used as a set and the byte is ignored, so disabling a path twice is undone by one
    /// ReenableFileWatcher.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _disabledPaths = new(PathComparer);
    /// <summary>
    /// Read without the lock in OnChanged and WatchFolder.
    /// </summary>
    private volatile bool _disabled;

    public OutputFileWatcher(IFileSystem fileSystem)
    {
        _fileSystem = fileSystem;
    }

    public void WatchFile(IOutputFile outputFile, IChangeManager changeManager, Action<IOutputFile, string> onTemplateChanged, Action<IOutputFile, string> onStagedFileChanged)
    {
        _handlersByPath[Path.GetFullPath(outputFile.TargetFilePath)] = path => onTemplateChanged(outputFile, path);
        // If the staged path equals the target path, this handler overwrites the one above.
        _handlersByPath[Path.GetFullPath(changeManager.GetStagedPath(outputFile.TargetFilePath))] = path => onStagedFileChanged(outputFile, path);
    }

    /// <summary>
    /// A folder that does not exist yet is not watched.
    /// </summary>
    public void WatchFolder(string folderPath)
    {
        if (_disabled || !Directory.Exists(folderPath))
        {
            return;
        }

        // The lock keeps Add from racing with Disable's dispose-and-clear.
        lock (_folderWatchers)
        {
            _folderWatchers.Add(_fileSystem.EnableCachingForAndWatch(Path.GetFullPath(folderPath), OnChanged));
        }
    }

    public void DisableFileWatcher(string path)
    {
        _disabledPaths[Path.GetFullPath(path)] = 0;
    }

    public void ReenableFileWatcher(string path)
    {
        _disabledPaths.TryRemove(Path.GetFullPath(path), out _);
    }

    /// <summary>
    /// Stops all watching for good.
    /// </summary>
    public void Disable()
    {
        _disabled = true;
        lock (_folderWatchers)
        {
            _folderWatchers.ForEach(x => x.Dispose());
            _folderWatchers.Clear();
        }
    }

    public void Dispose()
    {
        Disable();
    }

    private void OnChanged(string path)
    {
        var fullPath = Path.GetFullPath(path);
        // The full path is normalised as in WatchFile, so relative event paths still find their
        // handler.
        if (_disabled || _disabledPaths.ContainsKey(fullPath) || !_handlersByPath.TryGetValue(fullPath, out var handler))
        {
            return;
        }

        handler(fullPath);
    }
}
