using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

/// <summary>
/// Settings a module adds to a group that another module declares.
/// </summary>
public class SettingsGroupExtensionPersistable
{
    [XmlAttribute("extendGroupId")]
    public string ExtendGroupId { get; set; }

    [XmlArray("settings")]
    [XmlArrayItem("setting")]
    public List<SettingFieldPersistable> Settings { get; set; } = new();
}
