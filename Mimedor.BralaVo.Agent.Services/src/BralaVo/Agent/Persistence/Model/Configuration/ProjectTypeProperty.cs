using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Configuration;

/// <summary>
/// One property value of a project type, keyed by the id of its definition.
/// </summary>
public class ProjectTypeProperty
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("value")]
    public string Value { get; set; }
}
