using System.Linq;
using SystemPath = System.IO.Path;

namespace Mimedor.BralaVo.CrossPlatform.IO;

/// <summary>
/// Mirrors the System.IO.Path statics, but takes either separator on any platform: where the
/// platform separator is '/', backslashes in the given paths are read as separators too, so
/// paths stored by a Windows client still resolve.
/// </summary>
public static class Path
{
    public static readonly char DirectorySeparatorChar = SystemPath.DirectorySeparatorChar;
    public static readonly char AltDirectorySeparatorChar = SystemPath.AltDirectorySeparatorChar;

    public static string Combine(params string[] paths) => SystemPath.Combine(paths.Select(Normalize).ToArray());

    public static string Join(params string[] paths) => SystemPath.Join(paths.Select(Normalize).ToArray());

    public static string GetFullPath(string path) => SystemPath.GetFullPath(Normalize(path));

    public static string GetDirectoryName(string path) => SystemPath.GetDirectoryName(Normalize(path));

    public static string GetFileName(string path) => SystemPath.GetFileName(Normalize(path));

    public static string GetFileNameWithoutExtension(string path) => SystemPath.GetFileNameWithoutExtension(Normalize(path));

    public static string GetExtension(string path) => SystemPath.GetExtension(Normalize(path));

    public static string GetRelativePath(string relativeTo, string path) => SystemPath.GetRelativePath(Normalize(relativeTo), Normalize(path));

    public static bool IsPathRooted(string path) => SystemPath.IsPathRooted(Normalize(path));

    public static char[] GetInvalidPathChars() => SystemPath.GetInvalidPathChars();

    private static string Normalize(string path) => path == null || DirectorySeparatorChar == '\\' ? path : path.Replace('\\', DirectorySeparatorChar);
}
