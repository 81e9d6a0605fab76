/*
 * Watches output files and folders, taking two callbacks, each given the output file and a string,
 * for template and staged-file changes. Watching can be switched off per path or wholly, and the
 * watcher is disposable.
 */
using System;
using Mimedor.Engine;
using Mimedor.SoftwareFactory.Engine.ChangeManagement;

namespace Mimedor.SoftwareFactory.Engine
{
    public interface IOutputFileWatcher : IDisposable
    {
        void WatchFile(IOutputFile outputFile, IChangeManager changeManager, Action<IOutputFile, string> onTemplateChanged, Action<IOutputFile, string> onStagedFileChanged);
        void WatchFolder(string folderPath);
        void DisableFileWatcher(string path);
        void ReenableFileWatcher(string path);
        void Disable();
    }
}
