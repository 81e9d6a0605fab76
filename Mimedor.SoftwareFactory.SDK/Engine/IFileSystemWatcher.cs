using System;

namespace Mimedor.Engine;

/// <summary>
/// A change subscription on a folder; disposing it ends the subscription.
/// </summary>
public interface IFileSystemWatcher : IDisposable
{
    string Path { get; }
    bool EnableRaisingEvents { get; set; }
    void OnChange(string path);
}
