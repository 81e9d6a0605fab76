/*
 * Opens a template archive and reads its metadata entry into a template object that holds the
 * parsed metadata and the archive path. FullDescription is left unset. Any failure, whether a
 * missing metadata entry, an unreadable zip or a failed deserialization, produces null rather than
 * an exception.
 */
using System.IO;
using System.IO.Compression;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Packager.Packaging.ApplicationTemplate;
using Mimedor.BralaVo.Packaging.Api;

namespace Mimedor.BralaVo.Packaging.Services.ApplicationTemplates
{
    public class ApplicationTemplateHelper
    {
        /// <summary>
        /// Private, so callers only ever see it through the interface.
        /// </summary>
        private class FileSystemApplicationTemplate : IFullApplicationTemplate
        {
            public ApplicationTemplatePersistable Metadata { get; set; }

            public string FullDescription { get; set; }
            
            public string AbsolutePath { get; set; }
        }

        public static IFullApplicationTemplate GetArchiveContents(Stream stream, string archiveFileAbsolutePath, string context)
        {
            try
            {
                // leaveOpen is false, so disposing the archive also disposes the caller's stream.
                using (var package = new ZipArchive(stream, ZipArchiveMode.Read, false))
                {
                    var result = new FileSystemApplicationTemplate()
                    {
                        AbsolutePath = archiveFileAbsolutePath,
                    };

                    var metadataEntry = package.GetEntry(ApplicationTemplateConstants.MetadataFile);

                    if (metadataEntry == null)
                    {
                        // This exception is caught below and becomes null, so the caller cannot
                        // tell a missing metadata entry from a corrupt archive.
                        throw new System.Exception($"Could not find '{ApplicationTemplateConstants.MetadataFile}' in '{archiveFileAbsolutePath}");
                    }
                    
                    using (var streamMetadata = metadataEntry.Open())
                    {
                        // Returning inside the using blocks disposes the entry stream, the archive
                        // and the source stream only after the metadata is fully read.
                        result.Metadata = XmlSerializationHelper.LoadFromStream<ApplicationTemplatePersistable>(streamMetadata, context);
                        return result;
                    }
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }
}
