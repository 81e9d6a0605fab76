/*
 * Holds the current output log as an array of OutputLogFile entries. TryLoad returns null when the
 * file is missing. Saving normalizes paths and ordering before the base class runs, and
 * ReplaceTargetIds remaps the ids in every entry and then saves.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.CrossPlatform.IO;
using Path = System.IO.Path;

// ReSharper disable once CheckNamespace
namespace Mimedor.BralaVo.Agent.Persistence.Output
{
    /// <summary>
    /// Current output log, always at ".mimedor/output-log.xml" no matter what the application file
    /// is called.
    /// </summary>
    [XmlRoot("outputLog")]
    public class OutputLogPersistable : PersistableBase<OutputLogPersistable>
    {
        [XmlArray("files")]
        [XmlArrayItem("file")]
        public OutputLogFile[] Files { get; set; } = [];

        public OutputLogPersistable()
        {
        }

        public OutputLogPersistable(string applicationFilePath)
        {
            AbsolutePath = GetPath(applicationFilePath);
        }

        public static OutputLogPersistable TryLoad(string applicationFilePath, bool skipCache = false, bool enrichFromLegacyFile = true)
        {
            return FileSystem.Exists(GetPath(applicationFilePath))
                ? Load(applicationFilePath, skipCache, enrichFromLegacyFile)
                : null;
        }

        public static OutputLogPersistable Load(string applicationFilePath, bool skipCache = false, bool enrichFromLegacyFile = true)
        {
            return XmlSerializationHelper.LoadFromFile<OutputLogPersistable>(GetPath(applicationFilePath), skipCache: skipCache);
        }

        public void Save()
        {
            SaveIfChanged(logSave: true);
        }

        protected internal override bool SaveIfChanged(string absolutePath = null, bool logSave = false)
        {
            // Files are sorted by RelativePath, and each file's models by location type then
            // value, with null treated as empty. This keeps the written XML in one order no matter
            // how entries were added.
            Files = Files
                .OrderBy(x => x.RelativePath)
                .ToArray();

            foreach (var file in Files)
            {
                // Backslashes become forward slashes, so the stored paths use one separator style.
                file.RelativePath = file.RelativePath.Replace('\\', '/');
                file.Models = file.Models
                    .OrderBy(x => x.LocationType ?? "")
                    .ThenBy(x => x.LocationValue ?? "")
                    .ToArray();
            }

            // Logging is switched on for the base call, whatever logSave the caller passed.
            return base.SaveIfChanged(logSave: true);
        }

        /// <summary>
        /// For C:/apps/Shop.app this gives C:/apps/.mimedor/output-log.xml.
        /// </summary>
        public static string GetPath(string applicationFilePath)
        {
            return Path.Combine(
                Path.GetDirectoryName(applicationFilePath),
                ".mimedor",
                $"output-log.xml");
        }

        /// <summary>
        /// Each file remaps its project, correlation and model ids, and then Save runs, so this
        /// call also triggers a save.
        /// </summary>
        public void ReplaceTargetIds(IDictionary<string, IIdentifiablePersistable> copyMap)
        {
            foreach (var file in Files)
            {
                file.ReplaceTargetIds(copyMap);
            }

            Save();
        }
    }
}
