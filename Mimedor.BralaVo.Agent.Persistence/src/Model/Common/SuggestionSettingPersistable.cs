using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// A suggestion offered on elements of a type, shown in the listed locations and running the
/// inline Script or the designer script that ScriptReference points at.
/// </summary>
public class SuggestionSettingPersistable
{
    [XmlAttribute("specializationType")]
    public string SpecializationType { get; set; }

    [XmlAttribute("specializationTypeId")]
    public string SpecializationTypeId { get; set; }

    [XmlArray("locations")]
    [XmlArrayItem("location")]
    public List<string> Locations { get; set; } = new();

    [XmlElement("name")]
    public string Name { get; set; }

    [XmlElement("icon")]
    public IconModelPersistable Icon { get; set; }

    [XmlElement("filterFunction")]
    public string FilterFunction { get; set; }

    [XmlElement("displayFunction")]
    public string DisplayFunction { get; set; }

    [XmlElement("orderPriority")]
    public int OrderPriority { get; set; }

    [XmlElement("scriptReference")]
    public TargetReferencePersistable ScriptReference { get; set; }

    [XmlElement("script")]
    public string Script { get; set; }

    [XmlArray("dependencies")]
    [XmlArrayItem("dependency")]
    public List<TargetReferencePersistable> Dependencies { get; set; } = new();
}
