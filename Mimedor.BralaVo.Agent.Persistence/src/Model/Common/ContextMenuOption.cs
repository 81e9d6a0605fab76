using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// An entry of a designer context menu. The derived options are written with an xsi:type naming
/// their class, so a list of options reads back as the same derived types.
/// </summary>
[XmlInclude(typeof(ElementCreationOption))]
[XmlInclude(typeof(AssociationCreationOption))]
[XmlInclude(typeof(StereotypeCreationOption))]
[XmlInclude(typeof(MappingOption))]
[XmlInclude(typeof(RunScriptOption))]
public class ContextMenuOption
{
    [XmlIgnore]
    public ContextMenuOptionType Type => this switch
    {
        ElementCreationOption => ContextMenuOptionType.ElementCreation,
        AssociationCreationOption => ContextMenuOptionType.AssociationCreation,
        StereotypeCreationOption => ContextMenuOptionType.StereotypeCreation,
        MappingOption => ContextMenuOptionType.Mapping,
        RunScriptOption => ContextMenuOptionType.RunScript,
        _ => ContextMenuOptionType.Default
    };

    [XmlElement("group")]
    public int Group { get; set; }

    /// <summary>
    /// Kept as text: extensions insert an option at this index when it parses, and append it
    /// otherwise.
    /// </summary>
    [XmlElement("order")]
    public string Order { get; set; }

    [XmlElement("text")]
    public string Text { get; set; }

    [XmlElement("shortcut")]
    public string Shortcut { get; set; }

    [XmlElement("macShortcut")]
    public string MacShortcut { get; set; }

    [XmlElement("triggerOnDoubleClick")]
    public bool TriggerOnDoubleClick { get; set; }

    [XmlElement("icon")]
    public IconModelPersistable Icon { get; set; }

    [XmlElement("isOptionVisibleFunction")]
    public string IsOptionVisibleFunction { get; set; }

    [XmlElement("hasTopDivider")]
    public bool HasTopDivider { get; set; }

    [XmlElement("hasBottomDivider")]
    public bool HasBottomDivider { get; set; }

    [XmlArray("subMenuOptions")]
    [XmlArrayItem("option")]
    public List<ContextMenuOption> SubMenuOptions { get; set; } = new();

    /// <summary>
    /// Inserts the option at its parsed Order, clamped to [0, Count], or appends it when Order
    /// does not parse.
    /// </summary>
    internal static void InsertByOrder(List<ContextMenuOption> options, ContextMenuOption option)
    {
        if (!int.TryParse(option.Order, out var order))
        {
            order = options.Count;
        }

        options.Insert(System.Math.Max(System.Math.Min(order, options.Count), 0), option);
    }
}
