/*
 * Reads and writes the older output log, stored beside the application under the application's
 * name plus .output.log. For each generated file it lists the project, correlation id, overwrite
 * behaviour, both relative paths, the template version and an ignored flag with notes. Saving
 * sorts the entries by application-relative path and then rewrites the backslashes in those paths
 * to forward slashes before the base class takes over.
 */
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.Templates;
using Path = System.IO.Path;

// ReSharper disable once CheckNamespace
namespace Mimedor.BralaVo.Agent.Persistence.Output
{
    /// <remarks>
    /// This is the older, less performant, less consistent "legacy" output logging system that still exists within legacy
    /// templates and automated content. Please avoid using this for new automated content. Instead use
    /// <see cref="OutputLogPersistable"/> since it has:
    ///
    ///  * Faster to load since it uses Attributes rather than child elements
    ///  * Provides consistency in support for custom sub-folders within output targets
    /// </remarks>
    [XmlRoot("outputLog")]
    public class LegacyOutputLogPersistable : PersistableBase<LegacyOutputLogPersistable>
    {
        /// <summary>
        /// Starts as an empty array, so saving can sort it without a null check when nothing was
        /// loaded.
        /// </summary>
        [XmlArray("FileLogs")]
        [XmlArrayItem("FileLog")]
        public FileLog[] Files { get; set; } = [];

        public LegacyOutputLogPersistable()
        {
        }

        /// <summary>
        /// Sets AbsolutePath from the application path through GetPath, so the save that follows
        /// targets the .output.log file.
        /// </summary>
        public LegacyOutputLogPersistable(string applicationFilePath)
        {
            AbsolutePath = GetPath(applicationFilePath);
        }

        [XmlElement("ApplicationId")]
        public string ApplicationId { get; set; }

        public void Save()
        {
            SaveIfChanged(logSave: true);
        }

        /// <summary>
        /// Save and any direct caller end up here, and logging is always switched on for the base
        /// call.
        /// </summary>
        protected internal override bool SaveIfChanged(string absolutePath = null, bool logSave = false)
        {
            Files = Files
                .OrderBy(x => x.ApplicationRelativeFilePath)
                .ToArray();

            foreach (var log in Files)
            {
                // Only ApplicationRelativeFilePath is normalized; ProjectRelativeFilePath is
                // written as it stands.
                log.ApplicationRelativeFilePath = log.ApplicationRelativeFilePath.Replace('\\', '/');
            }

            return base.SaveIfChanged(logSave: true);
        }

        /// <summary>
        /// Returns null when the log file is missing, instead of calling the loader.
        /// </summary>
        public static LegacyOutputLogPersistable TryLoad(string applicationFilePath, bool skipCache = false)
        {
            return FileSystem.Exists(GetPath(applicationFilePath))
                ? Load(applicationFilePath, skipCache)
                : null;
        }

        public static LegacyOutputLogPersistable Load(string applicationFilePath, bool skipCache = false)
        {
            return XmlSerializationHelper.LoadFromFile<LegacyOutputLogPersistable>(GetPath(applicationFilePath), skipCache: skipCache);
        }

        /// <summary>
        /// For C:/apps/Shop.app this gives C:/apps/Shop.output.log.
        /// </summary>
        public static string GetPath(string applicationFilePath)
        {
            return Path.Combine(
                Path.GetDirectoryName(applicationFilePath),
                $"{Path.GetFileNameWithoutExtension(applicationFilePath)}.output.log");
        }

        public class FileLog
        {
            [XmlElement("ProjectId")]
            public string ProjectId { get; set; }

            [XmlElement("CorrelationId")]
            public string CorrelationId { get; set; }

            [XmlElement("OverwriteBehaviour")]
            public OverwriteBehaviour OverwriteBehaviour { get; set; }

            [XmlElement("ApplicationRelativeFilePath")]
            public string ApplicationRelativeFilePath { get; set; }

            [XmlElement("ProjectRelativeFilePath")]
            public string ProjectRelativeFilePath { get; set; }

            [XmlElement("TemplateVersion")]
            public string TemplateVersion { get; set; }

            [XmlElement("IsIgnored")]
            public bool IsIgnored { get; set; }

            [XmlElement("IsIgnoredNotes")]
            public string IsIgnoredNotes { get; set; }

            /// <summary>
            /// IsIgnoredNotes is left out of the XML when blank, while IsIgnored is always written.
            /// </summary>
            public bool ShouldSerializeIsIgnoredNotes() => !string.IsNullOrWhiteSpace(IsIgnoredNotes);
        }
    }
}
