using System.Xml.Linq;

namespace Mimedor.Utils;

/// <summary>
/// Parsed XML files by path, read once and shared by the plug-ins of a run.
/// </summary>
public interface IXmlFileCache
{
    /// <summary>
    /// Null when no file is at the path.
    /// </summary>
    XDocument GetFile(string fullPath);
    void Clear();
}
