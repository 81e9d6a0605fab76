/*
 * Holds how one element type is drawn, as plain XmlSerializer data with no logic of its own.
 * Position, Size and DefaultSize give dimensions as text. The three display lists hold the paths,
 * texts and SVG files drawn on the visual. StereotypesVisualSettings places the element's
 * stereotypes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// How an element type is drawn on a diagram. Child visual settings nest to any depth.
/// </summary>
public class ElementVisualSettingsPersistable
{
    [XmlAttribute("specializationType")]
    public string SpecializationType { get; set; }

    [XmlAttribute("specializationTypeId")]
    public string SpecializationTypeId { get; set; }

    /// <summary>
    /// Reference-typed settings such as this stay null when their element is missing from the file,
    /// so readers must check for null.
    /// </summary>
    [XmlElement("position")]
    public PositionSettings Position { get; set; }

    [XmlElement("size")]
    public SizeSettings Size { get; set; }

    [XmlElement("anchorPointsFunction")]
    public string AnchorPointsFunction { get; set; }

    /// <summary>
    /// Starts empty rather than null, so code can enumerate it even when the file has no
    /// displayPaths element.
    /// </summary>
    [XmlArray("displayPaths")]
    [XmlArrayItem("path")]
    public List<PathDrawSettings> DisplayPaths { get; set; } = new();

    [XmlArray("displayTexts")]
    [XmlArrayItem("text")]
    public List<TextDrawSettings> DisplayTexts { get; set; } = new();

    [XmlArray("displaySvgResources")]
    [XmlArrayItem("svg")]
    public List<SvgResourceDrawSettings> DisplaySvgResources { get; set; } = new();

    [XmlElement("defaultSize")]
    public SizeSettings DefaultSize { get; set; }

    /// <summary>
    /// A plain bool, so it is written on every save and reads as false when the element is missing.
    /// </summary>
    [XmlElement("autoResizeEnabledByDefault")]
    public bool AutoResizeEnabledByDefault { get; set; }

    [XmlElement("stereotypesVisualSettings")]
    public StereotypesVisualSettingsPersistable StereotypesVisualSettings { get; set; }

    [XmlArray("childElementVisualSettings")]
    [XmlArrayItem("visualSettings")]
    public List<ElementVisualSettingsPersistable> ChildElementVisualSettings { get; set; } = new();
}
