/*
 * Builds an application template zip archive from an iatspec metadata file and the folders beside
 * it. Both public Pack overloads first validate and deserialize the spec through GetMetadata, then
 * hand off to the private Pack. The private Pack writes entries in this order: the spec as the
 * metadata entry, any legacy content folder, the application folders (and, if requested, their
 * output folders) from a solution file next to the spec, and finally the resources folder. The
 * folder overload names and creates the file, while the stream overload writes into a stream the
 * caller keeps owning.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.CrossPlatform.IO;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;
using Mimedor.BralaVo.Packager.Utils;

namespace Mimedor.BralaVo.Packager.Packaging.ApplicationTemplate;

public static class ApplicationTemplatePackager
{
    /// <summary>
    /// Writes into a caller-supplied stream, which is left open afterwards because the archive is
    /// created with leaveOpen set; the caller must dispose it.
    /// </summary>
    public static void Pack(string iatspecPath, Stream destinationStream, ILog log)
    {
        var metadata = GetMetadata(iatspecPath);

        Pack(iatspecPath, metadata, destinationStream, log);
    }

    public static void Pack(string iatspecPath, string destinationFolder, ILog log)
    {
        var metadata = GetMetadata(iatspecPath);

        Directory.CreateDirectory(destinationFolder);

        // The file name comes from the metadata, e.g. Id "Shop" and Version "1.0" give
        // <destinationFolder>/Shop.1.0.iat; FileMode.Create overwrites an existing file of that
        // name.
        var destinationFilePath = Path.Combine(destinationFolder, ApplicationTemplateConstants.CreateName(metadata.Id, metadata.Version));
        destinationFilePath = Path.GetFullPath(destinationFilePath);

        using (var fileStream = new FileStream(destinationFilePath, FileMode.Create))
        {
            Pack(iatspecPath, metadata, fileStream, log);
        }

        log.Info($"Successfully created application template {destinationFilePath}");
    }

    /// <summary>
    /// Rejects a null, empty or whitespace path with ArgumentNullException and a missing file with
    /// FileNotFoundException, before any XML is read.
    /// </summary>
    private static ApplicationTemplatePersistable GetMetadata(string iatspecPath)
    {
        if (string.IsNullOrWhiteSpace(iatspecPath))
        {
            throw new ArgumentNullException(nameof(iatspecPath));
        }

        if (!File.Exists(iatspecPath))
        {
            throw new FileNotFoundException($"Could not find metadata file at {iatspecPath}");
        }

        return XmlSerializationHelper.LoadFromFile<ApplicationTemplatePersistable>(iatspecPath);
    }

    private static void Pack(string iatspecPath, ApplicationTemplatePersistable metadata, Stream destinationStream, ILog log)
    {
        var contentFolder = Path.Combine(Path.GetDirectoryName(iatspecPath), ApplicationTemplateConstants.ContentFolder);
        // Removes any trailing separators, because AddAllFilesInDirectory cuts this path's length
        // off each file path to form entry names.
        while (contentFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            contentFolder = contentFolder.Substring(0, contentFolder.Length - 1);
        }

        // Disposing the archive at the end of this method writes the zip's closing directory, but
        // with leaveOpen true it does not close destinationStream.
        using var archiveFile = new System.IO.Compression.ZipArchive(destinationStream, ZipArchiveMode.Create, true);
        // The spec is stored under the fixed name metadata.xml, whatever the spec file itself is
        // called.
        archiveFile.AddEntry(ApplicationTemplateConstants.MetadataFile, iatspecPath, log);

        if (Directory.Exists(contentFolder))
        {
            log.Warning($"Including resources from the 'content' folder will be made obsolete in later versions of the packager. Please rename the folder to 'resources'.");
            archiveFile.AddAllFilesInDirectory(contentFolder, ApplicationTemplateConstants.ContentFolder, log);
        }

        // Searches only the spec's own directory, not subfolders; if several .isln files exist,
        // whichever the enumeration yields first is used, and with none the application step is
        // skipped.
        var ideApplicationPath = Directory.EnumerateFiles(Path.GetDirectoryName(Path.GetFullPath(iatspecPath)), "*.isln").FirstOrDefault();

        if (ideApplicationPath != null)
        {
            var solution = SolutionPersistable.Load(ideApplicationPath);
            // Tracks output folders already packed, so applications that share one output location
            // are copied once; HashSet.Add returns false on a repeat.
            var packedOutputFolders = new System.Collections.Generic.HashSet<string>();
            foreach (var application in solution.GetApplications())
            {
                archiveFile.AddAllFilesInDirectory(application.DirectoryPath, $"applications/{application.Name}", log);
                var appOutputFolder = application.GetOutputLocation();
                // Output is copied only when IncludeSourceCode is true and the folder exists; Add
                // is checked last, so a folder is marked as packed only when both other conditions
                // hold.
                if (metadata.IncludeSourceCode == true &&
                    Directory.Exists(appOutputFolder) &&
                    packedOutputFolders.Add(appOutputFolder))
                {
                    foreach (var file in Directory.GetFiles(appOutputFolder, "*.*", SearchOption.AllDirectories))
                    {
                        var relativeFile = Path.GetRelativePath(appOutputFolder, file);
                        // Skips any file with a path segment named bin, obj or .vs,
                        // case-insensitively, e.g. sub/Bin/x.dll is left out while
                        // sub/binary/x.dll is kept.
                        if (!relativeFile.Split([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar], StringSplitOptions.RemoveEmptyEntries).Any(part =>
                                string.Equals(part, "bin", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(part, "obj", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(part, ".vs", StringComparison.OrdinalIgnoreCase)))
                        {
                            // Added directly, without the AddEntry logging; directory separators
                            // are turned into forward slashes here.
                            archiveFile.CreateEntryFromFile(file, $"output/{application.Name}/{relativeFile.Replace(Path.DirectorySeparatorChar, '/')}");
                        }
                    }
                }
            }
        }

        var resourcesFolder = Path.Combine(Path.GetDirectoryName(iatspecPath), ApplicationTemplateConstants.ResourcesFolder);
        // Resources are stored under the "content" entry folder, the same as the legacy folder; a
        // missing resources folder adds nothing.
        archiveFile.AddAllFilesInDirectory(resourcesFolder, ApplicationTemplateConstants.ContentFolder, log);
    }
}
