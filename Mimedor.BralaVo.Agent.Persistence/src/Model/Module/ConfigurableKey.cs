using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    /// <summary>
    /// Every property is written as an attribute. The type attribute must match a ConfigType member
    /// name, or the file fails to load.
    /// </summary>
    public class ConfigurableKey
    {
        /// <summary>
        /// Unique key used to reference the item. e.g. "entity-id".
        /// </summary>
        [XmlAttribute("key")]
        public string Key { get; set; }

        /// <summary>
        /// Description for the key which can be displayed to the user. e.g. "Set the id of an entity in .StaticContent.Definition.cs"
        /// </summary>
        [XmlAttribute("description")]
        public string Description { get; set; }

        /// <summary>
        /// (Optional) The default value for the key.
        /// </summary>
        [XmlAttribute("default")]
        public string DefaultValue { get; set; }

        /// <summary>
        /// The type of the value
        /// </summary>
        [XmlAttribute("type")]
        public ConfigType Type { get; set; }
    }
}
