/*
 * Adds files, byte arrays, streams and whole directory trees to a zip archive. Every other
 * overload ends in the stream overload, which adjusts the entry name, copies the content and logs
 * each entry.
 */
using System.IO;
using System.IO.Compression;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.CrossPlatform.IO;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Packager.Utils;

internal static class ZipArchiveExtensionMethods
{
    public static void AddAllFilesInDirectory(this ZipArchive zipArchive, string fromDirectory, string toDirectory, ILog log)
    {
        var fromFullDirectory = Path.Combine(fromDirectory);
        // A missing source directory adds nothing instead of failing.
        if (!Directory.Exists(fromFullDirectory))
        {
            return;
        }

        foreach (var file in Directory.GetFiles(fromFullDirectory, "*", SearchOption.AllDirectories))
        {
            // The entry name is the target folder joined with the file path after the source
            // prefix, e.g. file resources/img/a.png with target "content" gives content/img/a.png.
            zipArchive.AddEntry(Path.Join(toDirectory, file[fromFullDirectory.Length..]), file, log);
        }
    }

    public static void AddEntry(this ZipArchive zipArchive, string entryName, string sourceFile, ILog log)
    {
        using var fileStream = File.Open(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read);
        zipArchive.AddEntry(entryName, fileStream,log);
    }
    
    public static void AddEntry(this ZipArchive zipArchive, string entryName, byte[] sourceFile, ILog log)
    {
        using var contentStream = new MemoryStream(sourceFile);
        zipArchive.AddEntry(entryName, contentStream,log);
    }

    public static void AddEntry(this ZipArchive zipArchive, string entryName, Stream sourceFile, ILog log)
    {
        // After PathHelper's separator normalisation, leading slashes are stripped so that entry
        // names are relative to the archive root.
        entryName = PathHelper.EnsureUsesForwardSlashPathSeparator(entryName).TrimStart('/');
        using var zipStream = zipArchive.CreateEntry(entryName).Open();
        sourceFile.CopyTo(zipStream);
        log.Info($"Added {entryName}.");
    }
}
