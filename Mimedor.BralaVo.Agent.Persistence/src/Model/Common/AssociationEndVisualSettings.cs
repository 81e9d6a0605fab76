/*
 * Describes how an association end is drawn, with two text labels and two pointer styles, all
 * serialized as nested XML elements.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public class AssociationEndVisualSettings
{
    [XmlElement("primaryLabel")]
    public string PrimaryLabel { get; set; }

    [XmlElement("secondaryLabel")]
    public string SecondaryLabel { get; set; }

    /// <summary>
    /// XmlSerializer leaves a null pointer setting out of the XML.
    /// </summary>
    [XmlElement("pointIndicator")]
    public AssociationPointerSettings PointIndicator { get; set; }
    
    [XmlElement("navigableIndicator")]
    public AssociationPointerSettings NavigableIndicator { get; set; }
}

/// <summary>
/// Style values stay raw strings, so no color, width, dash or path format is checked on read or
/// write.
/// </summary>
public class AssociationPointerSettings
{
    [XmlElement("fillColor")]
    public string FillColor { get; set; }

    [XmlElement("lineColor")]
    public string LineColor { get; set; }

    [XmlElement("lineWidth")]
    public string LineWidth { get; set; }

    [XmlElement("lineDashArray")]
    public string LineDashArray { get; set; }

    [XmlElement("path")]
    public string Path { get; set; }
}
