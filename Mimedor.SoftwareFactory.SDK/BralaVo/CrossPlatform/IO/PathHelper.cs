using System.IO;
using System.Linq;

namespace Mimedor.BralaVo.CrossPlatform.IO;

/// <summary>
/// Path text helpers that give the same result on every platform.
/// </summary>
public static class PathHelper
{
    // Characters not allowed in a file name on any supported platform.
    private static readonly char[] InvalidFileNameChars = System.IO.Path.GetInvalidFileNameChars()
        .Concat(['<', '>', ':', '"', '/', '\\', '|', '?', '*'])
        .Distinct()
        .ToArray();

    /// <summary>
    /// Turns every backslash into a forward slash (null stays null). With doEnsureTrailingSlash a
    /// path naming an existing directory also ends in a slash; file paths are left without one.
    /// </summary>
    public static string EnsureUsesForwardSlashPathSeparator(this string path, bool doEnsureTrailingSlash = false)
    {
        if (path == null)
        {
            return null;
        }

        path = path.Replace('\\', '/');
        if (doEnsureTrailingSlash && !path.EndsWith('/') && Directory.Exists(path))
        {
            path += "/";
        }

        return path;
    }

    /// <summary>
    /// Replaces each character not allowed in a file name with an underscore.
    /// </summary>
    public static string ToValidFileName(string name)
    {
        return string.Concat(name.Select(c => InvalidFileNameChars.Contains(c) ? '_' : c));
    }
}
