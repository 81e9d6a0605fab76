/*
 * Packs a sample's metadata file, its legacy content folder and its resources folder into a .ias
 * zip archive in the destination folder. The archive is named from the Id and Version read from
 * the metadata. Input is checked before anything is created, and the metadata is stored under a
 * fixed entry name.
 */
using System;
using System.IO;
using System.IO.Compression;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model.Samples;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.Packager.Utils;

namespace Mimedor.BralaVo.Packager.Packaging.Samples
{
    public static class SamplePackager
    {
        public static void Pack(string iatspecPath, string destinationFolder, ILog log)
        {
            // A null, empty or whitespace path gives ArgumentNullException and a missing file
            // gives FileNotFoundException, both before any folder or file is created.
            if (string.IsNullOrWhiteSpace(iatspecPath))
            {
                throw new ArgumentNullException(nameof(iatspecPath));
            }

            if (!File.Exists(iatspecPath))
            {
                throw new FileNotFoundException($"Could not find metadata file at {iatspecPath}");
            }
            
            string contentFolder = Path.Combine(Path.GetDirectoryName(iatspecPath), SampleConstants.ContentFolder);
            while (contentFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                contentFolder = contentFolder.Substring(0, contentFolder.Length - 1);
            }

            // Only Id and Version from the deserialized metadata are used, to build the archive
            // name.
            var metadata = XmlSerializationHelper.LoadFromFile<SamplePersistable>(iatspecPath);

            Directory.CreateDirectory(destinationFolder);

            string destinationFilePath = Path.Combine(destinationFolder, SampleConstants.CreateName(metadata.Id, metadata.Version));
            destinationFilePath = Path.GetFullPath(destinationFilePath);

            // FileMode.Create overwrites an existing archive; the archive is disposed before the
            // stream, so the zip is complete before the success message is logged.
            using (var fileStream = new FileStream(destinationFilePath, FileMode.Create))
            using (var archiveFile = new System.IO.Compression.ZipArchive(fileStream, ZipArchiveMode.Create))
            {
                archiveFile.AddEntry(SampleConstants.MetadataFile, iatspecPath, log);

                if (Directory.Exists(contentFolder))
                {
                    log.Warning($"Including resources from the 'content' folder will be made obsolete in later versions of the packager. Please rename the folder to 'resources'.");
                    archiveFile.AddAllFilesInDirectory(contentFolder, SampleConstants.ContentFolder, log);
                }

                var resourcesFolder = Path.Combine(Path.GetDirectoryName(iatspecPath), SampleConstants.ResourcesFolder);
                // Resources are stored under the "content" entry folder, like the legacy folder; a
                // missing resources folder adds nothing.
                archiveFile.AddAllFilesInDirectory(resourcesFolder, SampleConstants.ContentFolder, log);
            }
            
            log.Info($"Successfully created application template {destinationFilePath}");
        }
    }
}
