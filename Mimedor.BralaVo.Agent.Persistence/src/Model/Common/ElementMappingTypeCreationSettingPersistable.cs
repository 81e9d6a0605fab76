/*
 * Pairs a specialization type, stored as an XML attribute, with the text of a nameFunction
 * element.
 */
using System.Xml.Serialization;
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class ElementMappingTypeCreationSettingPersistable
    {
        [XmlAttribute("specializationType")]
        public string SpecializationType { get; set; }
        [XmlElement("nameFunction")]
        public string NameFunction { get; set; }
    }
}
