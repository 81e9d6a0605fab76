/*
 * Holds the lists that another settings file adds to one association end; each list starts empty,
 * so an element missing from the XML reads back as an empty list, not null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Additions to one end of an association type defined in another designer settings file; see
/// <see cref="AssociationEndSettingsPersistable.AdjustFromExtension"/>.
/// </summary>
public class AssociationEndSettingsExtensionPersistable
{
    [XmlArray("implements")]
    [XmlArrayItem("trait")]
    public List<ImplementedTraitPersistable> Implements { get; set; } = new();

    [XmlArray("validateFunctions")]
    [XmlArrayItem("function")]
    public List<string> ValidateFunctions { get; set; } = new();

    /// <summary>
    /// Stored under acceptedChildren, the same element name that element settings use for their
    /// TypeOrder.
    /// </summary>
    [XmlArray("acceptedChildren")]
    [XmlArrayItem("type")]
    public List<TypeOrderPersistable> TypeOrder { get; set; } = new();

    /// <summary>
    /// Items may be derived option types, written with xsi:type so they read back as those types.
    /// </summary>
    [XmlArray("contextMenuOptions")]
    [XmlArrayItem("option")]
    public List<ContextMenuOption> ContextMenuOptions { get; set; } = new();

    [XmlArray("mappingOptions")]
    [XmlArrayItem("option")]
    public List<MappingOption> MappingOptions { get; set; } = new();
}
