/*
 * Loads, creates and saves the list of asset repository entries kept in a fixed config file.
 * LoadFromAppData points LoadOrCreate at a fixed subfolder of the user's application-data folder.
 * When that file is absent, an in-memory instance holding one built-in entry is returned, and
 * nothing is written until Save runs the base class's SaveIfChanged.
 */
using System;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.CrossPlatform.IO;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    [XmlRoot("assetRepositories")]
    public class AssetRepositoriesPersistable : PersistableBase<AssetRepositoriesPersistable>
    {
        public const string FileName = "mimedor.repositories.config";

        public static AssetRepositoriesPersistable LoadFromAppData()
        {
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Mimedor Architect", FileName);
            return LoadOrCreate(file);
        }

        public static AssetRepositoriesPersistable Load(string file)
        {
            return XmlSerializationHelper.LoadFromFile<AssetRepositoriesPersistable>(file);
        }
        
        public static AssetRepositoriesPersistable LoadOrCreate(string file)
        {
            // A missing file still yields an instance with AbsolutePath set, so a later Save knows
            // where to write.
            if (!FileSystem.Exists(file))
            {
                var persistable = new AssetRepositoriesPersistable();
                persistable.AbsolutePath = file;
                persistable.Entries = [GetBuiltIn()];
                return persistable;
            }

            return XmlSerializationHelper.LoadFromFile<AssetRepositoriesPersistable>(file);
        }

        [XmlArray("entries")]
        [XmlArrayItem("entry")]
        public AssetRepositoryEntry[] Entries { get; set; }

        /// <summary>
        /// Will save to <see cref="PersistableBase{T}.AbsolutePath"/>
        /// </summary>
        public void Save()
        {
            SaveIfChanged();
        }
        
        /// <summary>
        /// Seed entry flagged IsBuiltIn, whose name equals its address.
        /// </summary>
        private static AssetRepositoryEntry GetBuiltIn()
        {
            return new AssetRepositoryEntry
            {
                Address = "https://assets.example/",
                Name = "https://assets.example/",
                IsBuiltIn = true,
            };
        }
    }
}
