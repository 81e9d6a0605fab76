using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// The diagram's own context menu and how element and association types are drawn on it.
/// </summary>
public class DiagramSettings
{
    [XmlElement("addNewElementsTo")]
    public DiagramAddNewElementsTo AddNewElementsTo { get; set; }

    [XmlArray("contextMenuOptions")]
    [XmlArrayItem("option")]
    public List<ContextMenuOption> ContextMenuOptions { get; set; } = new();

    [XmlArray("elementVisualSettings")]
    [XmlArrayItem("elementVisualSetting")]
    public List<ElementVisualSettingsPersistable> ElementVisualSettings { get; set; } = new();

    [XmlArray("associationVisualSettings")]
    [XmlArrayItem("associationVisualSetting")]
    public List<AssociationVisualSettingsPersistable> AssociationVisualSettings { get; set; } = new();
}
