using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

/// <summary>
/// A setting a module or application template declares. Installing copies it into the
/// application's or user's settings, with DefaultValue as the starting value.
/// </summary>
public class SettingFieldPersistable
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("title")]
    public string Title { get; set; }

    [XmlElement("hint")]
    public string Hint { get; set; }

    [XmlAttribute("type")]
    public ModuleSettingControlType ControlType { get; set; }

    [XmlAttribute("orderPriority")]
    public int OrderPriority { get; set; }

    public bool ShouldSerializeOrderPriority() => OrderPriority != 0;

    [XmlElement("defaultValue")]
    public string DefaultValue { get; set; }

    [XmlElement("isRequired")]
    public bool IsRequired { get; set; }

    [XmlElement("isRequiredFunction")]
    public string IsRequiredFunction { get; set; }

    [XmlElement("isActiveFunction")]
    public string IsActiveFunction { get; set; }

    [XmlArray("options")]
    [XmlArrayItem("option")]
    public List<SettingFieldOptionPersistable> Options { get; set; }
}
