using System.Collections.Generic;
using System.IO;
using System.Linq;
using EditorConfig.Core;

namespace Mimedor.SoftwareFactory.LineEndingDetection;

/// <summary>
/// Resolves .editorconfig settings from .editorconfig files given by path and content, such as
/// the ones a run is about to write, rather than from the files on disk.
/// </summary>
internal class EditorConfigParser
{
    /// <summary>
    /// Ordered from the outermost folder inwards, as later files override earlier ones.
    /// </summary>
    private readonly EditorConfigFile[] _files;

    public EditorConfigParser((string FilePath, string Content)[] files)
    {
        _files = files
            .Select(x => EditorConfigFile.Parse(new StringReader(x.Content), Path.GetDirectoryName(Path.GetFullPath(x.FilePath)), Path.GetFullPath(x.FilePath)))
            .OrderBy(x => x.Directory.Length)
            .ToArray();
    }

    /// <summary>
    /// One configuration per path, from the given .editorconfig files in the path's folder and the
    /// folders above it.
    /// </summary>
    public IEnumerable<FileConfiguration> Parse(string[] filePaths)
    {
        var parser = new EditorConfig.Core.EditorConfigParser();
        return filePaths.Select(path => parser.Parse(path, _files.Where(x => path.StartsWith(x.Directory + Path.DirectorySeparatorChar))));
    }
}
