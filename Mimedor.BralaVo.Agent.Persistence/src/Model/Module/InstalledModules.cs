/*
 * Holds the installed module list persisted as a modules root element with one module element per
 * entry, conventionally in a file named modules.config. Load returns an empty instance bound to
 * the path when the file is absent and otherwise deserializes it; after deserialization duplicate
 * module ids are rejected and each entry reconciles its asset flags. Save sorts entries by id and
 * then writes only if content changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    [XmlRoot("modules")]
    public class InstalledModules : PersistableBase<InstalledModules>
    {
        public const string FileName = "modules.config";

        public InstalledModules()
        {
            Modules = new List<Module.InstalledModule>();
        }

        public InstalledModules(string absolutePath) : this()
        {
            AbsolutePath = absolutePath;
        }

        [XmlElement("module")]
        public List<InstalledModule> Modules { get; set; }

        public static InstalledModules Load(string absolutePath)
        {
            if (!FileSystem.Exists(absolutePath))
            {
                // A missing file yields an empty instance that still knows its path, rather than
                // an error.
                return new InstalledModules(absolutePath);
            }

            return XmlSerializationHelper.LoadFromFile<InstalledModules>(absolutePath);
        }

        public void Save()
        {
            // Sorting keeps the written order independent of insertion order, e.g. entries added
            // as b then a are saved as a, b.
            Modules = Modules.OrderBy(x => x.ModuleId).ToList();
            SaveIfChanged();
        }

        public override void OnAfterDeserialization()
        {
            // Grouping by ModuleId alone catches two entries for one module even when their
            // versions differ.
            if (Modules.GroupBy(x => x.ModuleId).Any(x => x.Count() > 1))
            {
                throw new Exception($"\"{System.IO.Path.GetFullPath(AbsolutePath)}\" has one or more duplicate entries. This is most likely due to an incorrectly resolved source control management merge conflict, please remove any duplicate entries and try again.");
            }

            foreach (var module in Modules)
            {
                module.OnAfterDeserialization();
            }
        }
    }
}
