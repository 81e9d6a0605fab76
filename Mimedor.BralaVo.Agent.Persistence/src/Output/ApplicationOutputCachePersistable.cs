/*
 * Persists an application's output cache: generated files indexed by path and installed modules
 * indexed by id. Each is held in an XmlSerializableDictionary, which the serializer sees as a list
 * and callers see as a sorted dictionary. Load reads the cache file from the location derived from
 * the application config folder, or starts empty when no file exists there. Save writes it back,
 * creating the folder first.
 */
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Mimedor.Utils.Logging;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Persistence.Output
{
    [XmlRoot("applicationOutputCache")]
    public class ApplicationOutputCachePersistable : PersistableBase<ApplicationOutputCachePersistable>
    {
        private XmlSerializableDictionary<string, ApplicationOutputCacheFile> _outputFilesByPath = new XmlSerializableDictionary<string, ApplicationOutputCacheFile>();
        private XmlSerializableDictionary<string, ApplicationOutputCacheModule> _installedModulesById = new XmlSerializableDictionary<string, ApplicationOutputCacheModule>();

        [XmlIgnore]
        public IDictionary<string, ApplicationOutputCacheModule> InstalledModulesById => _installedModulesById.Dictionary;

        [XmlArray("installedModules")]
        [XmlArrayItem("module")]
        public XmlSerializableDictionary<string, ApplicationOutputCacheModule> InstalledModules
        {
            get => _installedModulesById;
            // Copies the incoming items into a fresh wrapper keyed by each item's Key; a duplicate
            // key throws from SortedDictionary.Add.
            set => _installedModulesById = new XmlSerializableDictionary<string, ApplicationOutputCacheModule>(value);
        }

        [XmlIgnore]
        public IDictionary<string, ApplicationOutputCacheFile> OutputFilesByPath => _outputFilesByPath.Dictionary;

        [XmlArray("outputFiles")]
        [XmlArrayItem("file")]
        public XmlSerializableDictionary<string, ApplicationOutputCacheFile> OutputFiles
        {
            get => _outputFilesByPath;
            set => _outputFilesByPath = new XmlSerializableDictionary<string, ApplicationOutputCacheFile>(value);
        }

        public static ApplicationOutputCachePersistable Load(string applicationConfigFolder)
        {
            var outputCachePath = ApplicationPersistable.GetOutputCachePath(applicationConfigFolder);
            if (!FileSystem.Exists(outputCachePath))
            {
                // The new instance carries the target path, so a later Save knows where to write.
                return new ApplicationOutputCachePersistable
                {
                    AbsolutePath = outputCachePath
                };
            }
            return XmlSerializationHelper.LoadFromFile<ApplicationOutputCachePersistable>(outputCachePath);
        }

        public void Save()
        {
            var directoryPath = Path.GetDirectoryName(AbsolutePath);
            // The cache file may sit in a folder that does not exist yet, as when Load returned a
            // fresh instance.
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            Log.Info("Saving cached data : " + AbsolutePath);
            SaveIfChanged();
        }
    }
}
