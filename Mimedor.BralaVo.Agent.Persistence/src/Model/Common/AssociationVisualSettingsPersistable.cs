/*
 * Describes how an association line is drawn on a diagram: line style, colour, width, dash pattern
 * and direction, plus the visual settings for each end.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// How an association type is drawn on a diagram.
/// </summary>
public class AssociationVisualSettingsPersistable
{
    [XmlAttribute("specializationType")]
    public string SpecializationType { get; set; }

    [XmlAttribute("specializationTypeId")]
    public string SpecializationTypeId { get; set; }

    [XmlElement("lineType")]
    public AssociationVisualLineType LineType { get; set; }

    [XmlElement("lineColor")]
    public string LineColor { get; set; }

    /// <summary>
    /// Width and dash array are kept as strings, so the file's text is passed on without being
    /// parsed as numbers.
    /// </summary>
    [XmlElement("lineWidth")]
    public string LineWidth { get; set; }

    [XmlElement("lineDashArray")]
    public string LineDashArray { get; set; }

    /// <summary>
    /// Reads as false when the element is missing.
    /// </summary>
    [XmlElement("flowDirectionReversed")]
    public bool FlowDirectionReversed { get; set; }

    [XmlElement("sourceEnd")]
    public AssociationEndVisualSettings SourceEnd { get; set; }

    [XmlElement("targetEnd")]
    public AssociationEndVisualSettings TargetEnd { get; set; }
}
