using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Where the stereotypes of an element are drawn on its visual.
/// </summary>
public class StereotypesVisualSettingsPersistable
{
    [XmlElement("size")]
    public SizeSettings Size { get; set; }

    [XmlElement("position")]
    public PositionSettings Position { get; set; }
}
