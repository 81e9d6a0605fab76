using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// An SVG file drawn on an element's visual when ConditionFunction allows it.
/// </summary>
public class SvgResourceDrawSettings
{
    [XmlElement("conditionFunction")]
    public string ConditionFunction { get; set; }

    [XmlElement("absolutePath")]
    public string AbsolutePath { get; set; }

    [XmlElement("size")]
    public SizeSettings SizeSettings { get; set; }

    [XmlElement("position")]
    public PositionSettings PositionSettings { get; set; }
}
