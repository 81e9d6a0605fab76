using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Configuration;

/// <summary>
/// Defines a project type in the older configuration: its name, icon and the properties it
/// exposes.
/// </summary>
public class ProjectTypeDefinition
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlElement("icon")]
    public IconModelPersistable Icon { get; set; }

    [XmlArray("properties")]
    [XmlArrayItem("property")]
    public List<StereotypePropertyDefinitionPersistable> Properties { get; set; } = [];
}
