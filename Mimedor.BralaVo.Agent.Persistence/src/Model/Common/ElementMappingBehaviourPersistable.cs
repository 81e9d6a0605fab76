/*
 * Holds mapping behaviour flags; autoSelectChildren is an attribute and reads as false when
 * absent.
 */
using System.Xml.Serialization;
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{

    public class ElementMappingBehaviourPersistable
    {
        [XmlAttribute("autoSelectChildren")]
        public bool AutoSelectChildren { get; set; }
    }
}
