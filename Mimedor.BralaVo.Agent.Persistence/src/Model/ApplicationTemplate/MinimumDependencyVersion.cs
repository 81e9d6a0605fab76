/*
 * XML shape holding a dependency's id and minimum version, both read from attributes as plain
 * strings.
 */
using System.Xml.Serialization;
namespace Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate
{
    public class MinimumDependencyVersion
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }
    }
}
