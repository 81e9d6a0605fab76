using System.Collections.Generic;
using System.Xml.Serialization;
namespace Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate
{
    /// <summary>
    /// A titled group of components, from which one or several may be chosen.
    /// </summary>
    public class ApplicationTemplate_ComponentGroup
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("selectionMode")]
        public ComponentGroupSelectionMode SelectionMode { get; set; }

        [XmlArray("components")]
        [XmlArrayItem("component")]
        public List<ApplicationTemplate_Component> Components { get; set; } = new();
    }
}
