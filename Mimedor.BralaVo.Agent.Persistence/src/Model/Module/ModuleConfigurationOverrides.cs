/*
 * Persists per-module overrides for templates, decorators and factory extensions under a
 * packageConfigOverride root, with ModuleId written as the packageId element. GetItemOverrides
 * picks the list matching the item type and returns the entry for the id, creating and appending
 * an empty one when none exists, so values set on the result through the IModuleItemOverride
 * extensions land in a list this object serializes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    [XmlRoot("packageConfigOverride")]
    public class ModuleConfigurationOverrides : PersistableBase<ModuleConfigurationOverrides>
    {
        public const string FileExtension = "module.config";
        public const string FolderName = "Mimedor.Modules.Config";

        public ModuleConfigurationOverrides()
        {
            // The three lists start empty so lookups after plain construction never meet a null
            // list.
            Templates = new List<ModuleItemOverrides>();
            Decorators = new List<ModuleItemOverrides>();
            FactoryExtensions = new List<ModuleItemOverrides>();
        }

        [XmlElement("packageId")]
        public string ModuleId { get; set; }

        [XmlArray("templates"), XmlArrayItem("template")]
        public List<ModuleItemOverrides> Templates { get; set; }

        [XmlArray("decorators"), XmlArrayItem("decorator")]
        public List<ModuleItemOverrides> Decorators { get; set; }

        [XmlArray("factoryExtensions"), XmlArrayItem("factoryExtension")]
        public List<ModuleItemOverrides> FactoryExtensions { get; set; }
        
        public IModuleItemOverride GetItemOverrides(ModuleItemType itemType, string itemId)
        {
            switch (itemType)
            {
                case ModuleItemType.Template:
                    return GetItemOverride(itemId, Templates);
                case ModuleItemType.Decorator:
                    return GetItemOverride(itemId, Decorators);
                case ModuleItemType.FactoryExtension:
                    return GetItemOverride(itemId, FactoryExtensions);
                // Any other item type throws rather than returning null.
                default:
                    throw new Exception("Not Supported PackageItemType");
            }
        }

        private static IModuleItemOverride GetItemOverride(string itemId, List<ModuleItemOverrides> collection)
        {
            // SingleOrDefault throws if the list holds two entries with the same id.
            var result = collection.SingleOrDefault(x => x.Id == itemId);
            if (result == null)
            {
                // An unknown id adds an entry, so even a read-only lookup grows the list.
                result = new ModuleItemOverrides() { Id = itemId };
                collection.Add(result);
            }
            return result;
        }
    }
}
