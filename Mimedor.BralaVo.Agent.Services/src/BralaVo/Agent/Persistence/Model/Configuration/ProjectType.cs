using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Configuration;

/// <summary>
/// The project type chosen for a project, by definition id, with its property values.
/// </summary>
public class ProjectType
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlArray("properties")]
    [XmlArrayItem("property")]
    public List<ProjectTypeProperty> Properties { get; set; } = [];
}
