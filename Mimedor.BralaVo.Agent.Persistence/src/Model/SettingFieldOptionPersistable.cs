/*
 * Holds one choice for a setting field, its stored value and its display description, both written
 * as XML attributes.
 */
using System.Xml.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    public class SettingFieldOptionPersistable : ISettingFieldOptionPersistable
    {
        [XmlAttribute("value")]
        public string Value { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }
    }
}
