/*
 * Holds an element macro's trigger attribute, its dependency references and its script as XML;
 * XmlSerializer skips Source, so it is not written to the file.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class ElementMacroPersistable
    {
        [XmlAttribute("trigger")]
        public string Trigger { get; set; }
        [XmlArray("dependencies")]
        [XmlArrayItem("dependency")]
        public List<TargetReferencePersistable> Dependencies { get; set; }
        [XmlElement("script")]
        public string Script { get; set; }
        [XmlIgnore]
        public string Source { get; set; }
    }
}
