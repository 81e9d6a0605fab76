/*
 * Reads a sample archive's metadata. The zip stream is opened, the metadata entry is deserialized
 * from XML into a SamplePersistable, and its fields are copied into a private IFullSample
 * implementation that also keeps the whole persistable. Any failure, including a missing entry, a
 * corrupt archive or a deserialization error, gives a null result.
 */
using System;
using System.IO;
using System.IO.Compression;
using Mimedor.BralaVo.Agent.Persistence.Model.Samples;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Packager.Packaging.Samples;

namespace Mimedor.BralaVo.Packaging.Services.Samples
{
    public class SampleArchiveFileHelper
    {
        /// <summary>
        /// Private, so callers see only the IFullSample interface.
        /// </summary>
        private class FileSystemSample : IFullSample
        {
            public string Identifier { get; set; }
            public string Version { get; set; }
            public string Name { get; set; }
            public string ShortDescription { get; set; }
            public string AbsolutePath { get; set; }
            public string ImageUrl { get; set; }
            public int Priority { get; set; }
            public string SupportedClientVersions { get; set; }
            public SamplePersistable Metadata { get; set; }
        }

        public static IFullSample GetArchiveContents(Stream stream, string archiveFileAbsolutePath, string context)
        {
            try
            {
                // With leaveOpen false, disposing the archive also disposes the caller's stream.
                using var archive = new ZipArchive(stream, ZipArchiveMode.Read, false);
                var sample = new FileSystemSample();
                sample.AbsolutePath = archiveFileAbsolutePath;

                var metadataFileEntry = archive.GetEntry(SampleConstants.MetadataFile);
                // Thrown only to be caught below, so a missing metadata entry also ends in null.
                if (metadataFileEntry == null) throw new Exception($"Could not find '{SampleConstants.MetadataFile}' in '{archiveFileAbsolutePath}");

                using (var metadataStream = metadataFileEntry.Open())
                {
                    var persistable = XmlSerializationHelper.LoadFromStream<SamplePersistable>(metadataStream, context);

                    sample.Metadata = persistable;
                    sample.Identifier = persistable.Id;
                    sample.Version = persistable.Version;
                    sample.Name = persistable.DisplayName;
                    sample.ShortDescription = persistable.ShortDescription;
                    sample.ImageUrl = persistable.ImageUrl;
                    sample.Priority = persistable.Priority;
                    sample.SupportedClientVersions = persistable.SupportedClientVersions;

                    return sample;
                }
            }
            catch (Exception)
            {
                // Returning null lets FileSystemSampleRepository.GetAll filter out unreadable
                // archives instead of failing a whole search.
                return null;
            }
        }
    }
}
