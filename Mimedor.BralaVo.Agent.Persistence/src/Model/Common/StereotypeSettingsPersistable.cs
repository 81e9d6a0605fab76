using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// The types a stereotype definition may be targeted at.
/// </summary>
public class StereotypeSettingsPersistable
{
    [XmlArray("targetTypeOptions")]
    [XmlArrayItem("option")]
    public List<TargetTypeOption> TargetTypeOptions { get; set; } = new();
}
