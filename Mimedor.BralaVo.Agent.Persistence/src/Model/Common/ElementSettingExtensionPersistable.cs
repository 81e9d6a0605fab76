/*
 * Describes what one designer settings file adds to an element type defined in another. It is read
 * with XmlSerializer and merged into the matching ElementSettingPersistable. Accepted children are
 * inserted by Order, and one that equals an existing entry throws. Traits are added only when
 * their Id is new. Context menu options go in by order, and the other lists are appended. Child
 * element extensions are held back until ApplyChildExtensions runs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Additions that one designer settings file makes to an element type defined in another; see
/// <see cref="ElementSettingPersistable.AdjustFromExtension"/>.
/// </summary>
public class ElementSettingExtensionPersistable
{
    /// <summary>
    /// Matched against a child setting's SpecializationTypeId among the siblings first, then
    /// through designerSettings.GetElementSettings. If neither matches, the extension is skipped
    /// without error.
    /// </summary>
    [XmlAttribute("specializationTypeId")]
    public string SpecializationTypeId { get; set; }

    [XmlArray("implements")]
    [XmlArrayItem("trait")]
    public List<ImplementedTraitPersistable> Implements { get; set; } = new();

    /// <summary>
    /// This list, Macros, MappingSettings and MappingOptions are appended to the target as they
    /// are, with no check for duplicates.
    /// </summary>
    [XmlArray("validateFunctions")]
    [XmlArrayItem("function")]
    public List<string> ValidateFunctions { get; set; } = new();

    [XmlArray("acceptedChildren")]
    [XmlArrayItem("type")]
    public List<TypeOrderPersistable> TypeOrder { get; set; } = new();

    [XmlArray("macros")]
    [XmlArrayItem("macro")]
    public List<ElementMacroPersistable> Macros { get; set; } = new();

    /// <summary>
    /// These are appended to the target's own extensions rather than applied at once, so they take
    /// effect in the later ApplyChildExtensions pass.
    /// </summary>
    [XmlArray("childElementExtensions")]
    [XmlArrayItem("elementExtension")]
    public List<ElementSettingExtensionPersistable> ChildElementExtensions { get; set; } = new();

    [XmlArray("mappingSettings")]
    [XmlArrayItem("mappingSetting")]
    public List<MappingSettingPersistable> MappingSettings { get; set; } = new();

    [XmlArray("contextMenuOptions")]
    [XmlArrayItem("option")]
    public List<ContextMenuOption> ContextMenuOptions { get; set; } = new();

    [XmlArray("mappingOptions")]
    [XmlArrayItem("option")]
    public List<MappingOption> MappingOptions { get; set; } = new();
}
