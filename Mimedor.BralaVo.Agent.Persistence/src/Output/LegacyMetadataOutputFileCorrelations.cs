/*
 * Reads the older XML that maps each output file's relative path to the metadata models it came
 * from. Each model carries an id, a location type and a location value.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.CrossPlatform.IO;
using Path = System.IO.Path;
using System.Xml.Serialization;

// ReSharper disable once CheckNamespace
namespace Mimedor.BralaVo.Agent.Persistence.Output
{
    /// <summary>
    /// Read-only legacy file at ".mimedor/metadata-file-correlations.xml" next to the application.
    /// It is loaded only, with no save path shown here.
    /// </summary>
    [XmlRoot("metadataFileCorrelations")]
    public class LegacyMetadataOutputFileCorrelations : PersistableBase<LegacyOutputLogPersistable>
    {
        /// <summary>
        /// Returns null when the file is absent. skipCache is passed on to
        /// XmlSerializationHelper.LoadFromFile.
        /// </summary>
        public static LegacyMetadataOutputFileCorrelations TryLoad(string applicationFilePath, bool skipCache = false)
        {
            return FileSystem.Exists(GetPath(applicationFilePath))
                ? Load(applicationFilePath, skipCache)
                : null;
        }

        public static LegacyMetadataOutputFileCorrelations Load(string applicationFilePath, bool skipCache = false)
        {
            return XmlSerializationHelper.LoadFromFile<LegacyMetadataOutputFileCorrelations>(GetPath(applicationFilePath), skipCache: skipCache);
        }

        private static string GetPath(string applicationFilePath)
        {
            // The application file's own name plays no part here: Shop.app in C:/apps gives
            // C:/apps/.mimedor/metadata-file-correlations.xml, so every application file in one
            // folder maps to the same path.
            return Path.Combine(Path.GetDirectoryName(applicationFilePath), ".mimedor", $"metadata-file-correlations.xml");
        }

        [XmlArray("files")]
        [XmlArrayItem("file")]
        public List<FileItem> Files { get; set; } = new();

        /// <summary>
        /// The nested types mirror the XML: each file element holds a list of models, and each
        /// model keeps its details in attributes.
        /// </summary>
        public class FileItem
        {
            [XmlAttribute("relativePath")]
            public string RelativePath { get; set; }

            [XmlArray("metadataModels")]
            [XmlArrayItem("model")]
            public List<MetadataModel> Models { get; set; } = new();

            public class MetadataModel
            {
                [XmlAttribute("id")]
                public string Id { get; set; }

                [XmlAttribute("locationType")]
                public string LocationType { get; set; }

                [XmlAttribute("locationValue")]
                public string LocationValue { get; set; }
            }
        }
    }
}
