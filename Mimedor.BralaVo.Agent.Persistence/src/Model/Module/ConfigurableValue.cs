using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    /// <summary>
    /// These properties have no Xml attributes, so XmlSerializer writes them as child elements
    /// named after the properties.
    /// </summary>
    public class ConfigurableValue
    {
        /// <summary>
        /// XmlSerializer needs a parameterless constructor.
        /// </summary>
        public ConfigurableValue()
        {
        }

        public ConfigurableValue(string key, string defaultValue, string description, ConfigType type)
        {
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
            Type = type;
        }

        
        /// <summary>
        /// Unique key used to reference the item e.g. "Force Delta Serialization".
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// (Optional) The default value for the key.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// Description of the item.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Type of the value
        /// </summary>
        public ConfigType Type { get; set; }
    }
}
