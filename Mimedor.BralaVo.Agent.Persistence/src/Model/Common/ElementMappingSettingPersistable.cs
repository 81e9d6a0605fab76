/*
 * Describes one element mapping rule: criteria, target, behaviour and nested child rules of the
 * same type, which form a recursive tree in XML.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class ElementMappingSettingPersistable
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("criteria")]
        public ElementMappingCriteriaSettingPersistable Criteria { get; set; } = new();

        [XmlElement("mapTo")]
        public ElementMappingMapToSettingPersistable MapTo { get; set; } = new();

        [XmlElement("behaviour")]
        public ElementMappingBehaviourPersistable Behaviour { get; set; } = new();
        [XmlArray("childMappings")]
        [XmlArrayItem("mapping")]
        public List<ElementMappingSettingPersistable> ChildMappingSettings { get; set; } = new();
    }
}
