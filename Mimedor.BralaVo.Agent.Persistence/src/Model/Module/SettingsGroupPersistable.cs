using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

/// <summary>
/// A group of settings a module or application template declares; Type tells whether the group
/// goes to the application's settings or the user's.
/// </summary>
public class SettingsGroupPersistable
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("title")]
    public string Title { get; set; }

    [XmlAttribute("type")]
    public SettingGroupPersistableType Type { get; set; }

    [XmlArray("settings")]
    [XmlArrayItem("setting")]
    public List<SettingFieldPersistable> Settings { get; set; } = new();
}
