using System.Xml.Serialization;
#nullable enable
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    /// <summary>
    /// This is one step of a mapped path; Type is "element" or "association".
    /// </summary>
    public class MetadataInstallationMappingPathTarget
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("name")]
        public string? Name { get; set; }
        [XmlAttribute("type")]
        public string Type { get; set; }
        [XmlAttribute("specialization")]
        public string? Specialization { get; set; }
    }
}
