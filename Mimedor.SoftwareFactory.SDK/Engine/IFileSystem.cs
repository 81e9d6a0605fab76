using System;

namespace Mimedor.Engine;

/// <summary>
/// File access that can be swapped for a caching or watching implementation.
/// </summary>
public interface IFileSystem
{
    string ReadAllText(string path);
    bool Exists(string path);
    void WriteAllText(string path, string contents);
    void Delete(string path);
    string[] ReadAllLines(string path);
    void Move(string sourceFileName, string destFileName, bool overwrite);
    IFileSystemWatcher EnableCachingForAndWatch(string path, Action<string> onChanged);
    void EnableCachingFor(string path, string uniqueIdentifier = null);
    void DisableCachingFor(string uniqueIdentifier);
}
