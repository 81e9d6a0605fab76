/*
 * Static facade that forwards most file operations to a swappable IFileSystem held in Instance,
 * and exposes the path comparison rules used elsewhere in persistence.
 */
using System;
using System.IO;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Persistence
{
    public static class FileSystem
    {
        /// <summary>
        /// Must be assigned before any forwarding member is called; while it is null those calls
        /// throw NullReferenceException. ReadAllLines, ReadAllBytes and WriteAllBytes call
        /// System.IO.File directly and do not use it.
        /// </summary>
        public static IFileSystem Instance { get; set; }

        public static string ReadAllText(string path) => Instance.ReadAllText(path);

        public static bool Exists(string path) => Instance.Exists(path);

        public static void WriteAllText(string path, string contents) => Instance.WriteAllText(path, contents);

        public static void Delete(string path) => Instance.Delete(path);

        public static void ReadAllLines(string path) => File.ReadAllLines(path);

        public static IFileSystemWatcher EnableCachingForAndWatch(string path, Action<string> onChanged) => Instance.EnableCachingForAndWatch(path, onChanged);

        public static void EnableCachingFor(string path, string uniqueIdentifier = null) => Instance.EnableCachingFor(path, uniqueIdentifier);

        public static void DisableCachingFor(string path) => Instance.DisableCachingFor(path);
        
        public static byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);
       
        public static void WriteAllBytes(string path, byte[] bytes) => File.WriteAllBytes(path, bytes);

        /// <summary>
        /// A backslash separator is taken to mean a case-insensitive file system, so paths there
        /// compare ordinally ignoring case, and elsewhere ordinally with case; SyncFolder builds
        /// its lookup of saved files with StringComparer.
        /// </summary>
        internal static readonly bool IgnoreCase = Path.DirectorySeparatorChar == '\\';
        internal static readonly StringComparer StringComparer = IgnoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
        internal static readonly StringComparison StringComparison = IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
    }
}
