using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// A text drawn on an element's visual when ConditionFunction allows it.
/// </summary>
public class TextDrawSettings
{
    [XmlElement("conditionFunction")]
    public string ConditionFunction { get; set; }

    [XmlElement("textFunction")]
    public string TextFunction { get; set; }

    [XmlElement("styleFunction")]
    public string StyleFunction { get; set; }

    [XmlElement("size")]
    public SizeSettings SizeSettings { get; set; }

    [XmlElement("position")]
    public PositionSettings PositionSettings { get; set; }
}
