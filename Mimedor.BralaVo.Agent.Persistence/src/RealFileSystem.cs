/*
 * Backs IFileSystem with direct System.IO.File calls and no caching.
 */
using System;
using System.IO;
using Mimedor.Engine;

namespace Mimedor.BralaVo.Agent.Persistence
{
    public class RealFileSystem : IFileSystem
    {
        public string ReadAllText(string path) => File.ReadAllText(path);
        public bool Exists(string path) => File.Exists(path);
        public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);
        public void Delete(string path) => File.Delete(path);
        public string[] ReadAllLines(string path) => File.ReadAllLines(path);

        /// <summary>
        /// With overwrite true, an existing destination is replaced instead of throwing.
        /// </summary>
        public void Move(string sourceFileName, string destFileName, bool overwrite)
        {
            File.Move(sourceFileName, destFileName, overwrite);
        }

        /// <summary>
        /// Caching and watching are not supported here: these three members always throw
        /// NotSupportedException, so the matching FileSystem facade calls fail while this is the
        /// installed instance.
        /// </summary>
        public IFileSystemWatcher EnableCachingForAndWatch(string path, Action<string> onChanged) => throw new NotSupportedException();
        public void EnableCachingFor(string path, string uniqueIdentifier = null) => throw new NotSupportedException();
        public void DisableCachingFor(string uniqueIdentifier) => throw new NotSupportedException();
    }
}
