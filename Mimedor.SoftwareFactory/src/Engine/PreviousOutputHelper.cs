using System.IO;
using System.Linq;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.SoftwareFactory.Engine;

/// <summary>
/// Where the template output a file was last generated with is kept: the previous-output folder
/// mirrors the output folder.
/// </summary>
internal static class PreviousOutputHelper
{
    /// <summary>
    /// The mirror of filePath under the previous-output folder, e.g. "/app/out/src/A.cs" with
    /// output location "/app/out" gives "&lt;previousOutputFolder&gt;/src/A.cs". A file outside the
    /// output location keeps its place inside the folder by naming each ".." as "_".
    /// </summary>
    public static string GetPreviousOutputFileName(string outputLocation, string filePath, string previousOutputFolder)
    {
        var relativePath = Path.GetRelativePath(outputLocation, filePath)
            .Replace('\\', '/')
            .Split('/')
            .Select(x => x == ".." ? "_" : x);

        return Path.GetFullPath(Path.Combine([previousOutputFolder, .. relativePath]));
    }

    /// <summary>
    /// Makes sure the previous-output folder exists before changes read or write it.
    /// </summary>
    public static void EnsurePreviousTemplateOutputMigrated(string previousOutputFolder)
    {
        Directory.CreateDirectory(previousOutputFolder);
    }
}
