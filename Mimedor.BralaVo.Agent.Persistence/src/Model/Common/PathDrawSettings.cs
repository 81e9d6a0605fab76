using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// A path drawn on an element's visual when ConditionFunction allows it.
/// </summary>
public class PathDrawSettings
{
    [XmlElement("conditionFunction")]
    public string ConditionFunction { get; set; }

    [XmlElement("pathFunction")]
    public string PathFunction { get; set; }

    [XmlElement("lineColor")]
    public string LineColor { get; set; }

    [XmlElement("lineWidth")]
    public string LineWidth { get; set; }

    [XmlElement("lineDashArray")]
    public string LineDashArray { get; set; }

    [XmlElement("fillColor")]
    public string FillColor { get; set; }
}
