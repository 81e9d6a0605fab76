/*
 * Stores the diagram layout of one element: id, stacking order, position, size, and an optional
 * auto-resize flag, under a classVisual root element.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Visual;

[XmlRoot("classVisual")]
public class ElementVisualPersistable : PersistableBase<ElementVisualPersistable>
{
    public const string FileExtension = "xml";

    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("zIndex")]
    public int ZIndex { get; set; }

    [XmlElement("position")]
    public Point Position { get; set; }

    [XmlElement("size")]
    public Size Size { get; set; }

    [XmlElement("autoResizeEnabled")]
    public bool? AutoResizeEnabled { get; set; }

    /// <summary>
    /// XmlSerializer calls this by naming convention, so the auto-resize element is written only
    /// when a value is set.
    /// </summary>
    public bool ShouldSerializeAutoResizeEnabled() => AutoResizeEnabled != null;
}
