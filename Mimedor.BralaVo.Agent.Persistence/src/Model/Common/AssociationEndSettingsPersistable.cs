/*
 * Holds the designer settings of one association end and merges extensions from other settings
 * files into them. Its lists start empty, so AdjustFromExtension can add to them without null
 * checks. The merge changes this object in place: accepted child types are inserted by their
 * order, menu options by parsed index, traits only when their id is new, and validate functions
 * and mapping options are appended.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Designer settings for one end of an association type; shaped like element settings.
/// </summary>
public class AssociationEndSettingsPersistable : IAssociationEndSettings
{
    [XmlAttribute("specializationType")]
    public string SpecializationType { get; set; }

    [XmlAttribute("specializationTypeId")]
    public string SpecializationTypeId { get; set; }

    [XmlElement("comment")]
    public string Comment { get; set; }

    [XmlArray("implements")]
    [XmlArrayItem("trait")]
    public List<ImplementedTraitPersistable> Implements { get; set; } = new();

    [XmlElement("displayFunction")]
    public string DisplayFunction { get; set; }

    [XmlElement("nameAccessibilityMode")]
    public FieldAccessibilityMode NameAccessibilityMode { get; set; }

    [XmlElement("defaultNameFunction")]
    public string DefaultNameFunction { get; set; }

    [XmlElement("nameMustBeUnique")]
    public bool NameMustBeUnique { get; set; }

    /// <summary>
    /// Null means not set and is left out of the written file, so an unset value can be told apart
    /// from false.
    /// </summary>
    [XmlElement("allowSetValue")]
    public bool? AllowSetValue { get; set; }

    public bool ShouldSerializeAllowSetValue() => AllowSetValue.HasValue;

    [XmlArray("validateFunctions")]
    [XmlArrayItem("function")]
    public List<string> ValidateFunctions { get; set; } = new();

    [XmlElement("icon")]
    public IconModelPersistable Icon { get; set; }

    [XmlElement("iconFunction")]
    public string IconFunction { get; set; }

    [XmlElement("sortChildren")]
    public SortChildrenOptions? SortChildren { get; set; }

    public bool ShouldSerializeSortChildren() => SortChildren.HasValue;

    [XmlElement("allowSorting")]
    public bool? AllowSorting { get; set; }

    public bool ShouldSerializeAllowSorting() => AllowSorting.HasValue;

    /// <summary>
    /// Stored under acceptedChildren. AdjustFromExtension keeps this list sorted by each entry's
    /// Order when it inserts.
    /// </summary>
    [XmlArray("acceptedChildren")]
    [XmlArrayItem("type")]
    public List<TypeOrderPersistable> TypeOrder { get; set; } = new();

    [XmlElement("typeReferenceSetting")]
    public TypeReferenceSettingPersistable TypeReferenceSetting { get; set; }

    [XmlArray("childElementSettings")]
    [XmlArrayItem("childElementSetting")]
    public List<ElementSettingPersistable> ChildElementSettings { get; set; } = new();

    [XmlArray("contextMenuOptions")]
    [XmlArrayItem("option")]
    public List<ContextMenuOption> ContextMenuOptions { get; set; } = new();

    [XmlArray("mappingOptions")]
    [XmlArrayItem("option")]
    public List<MappingOption> MappingOptions { get; set; } = new();

    /// <summary>
    /// Merges an extension into this end: accepted child types, context menu options (placed by
    /// their Order), mapping options, traits and validate functions are added. A child type that
    /// is already accepted throws.
    /// </summary>
    public void AdjustFromExtension(AssociationEndSettingsExtensionPersistable extension)
    {
        foreach (var type in extension.TypeOrder)
        {
            // TypeOrderPersistable's own Equals decides what counts as a duplicate. The exception
            // stops the whole merge, and any items added before it stay added.
            if (TypeOrder.Any(x => x.Equals(type)))
            {
                throw new System.Exception(
                    $"AssociationEndSettings [{SpecializationType}] already has a TypeOrder option with SpecializationType [{type}].");
            }

            // Inserts before the first entry with a greater Order. With orders 1, 3 and 5, a new 4
            // lands at index 2, giving 1, 3, 4, 5. A new 9 finds no match, gets -1, and is
            // appended. Equal orders go after the existing ones.
            var index = TypeOrder.FindIndex(x => x.Order > type.Order);
            TypeOrder.Insert(index < 0 ? TypeOrder.Count : index, type);
        }

        foreach (var contextMenuOption in extension.ContextMenuOptions)
        {
            // Order "2" goes in at index 2, a number beyond the list end is clamped to append, and
            // text that does not parse is appended.
            ContextMenuOption.InsertByOrder(ContextMenuOptions, contextMenuOption);
        }

        // The filter runs lazily as traits are added, so a second trait in the same extension with
        // an id already added is also skipped.
        foreach (var trait in extension.Implements.Where(t => Implements.All(x => x.Id != t.Id)))
        {
            Implements.Add(trait);
        }

        // These are appended with no duplicate check, so applying the same extension twice repeats
        // its entries.
        ValidateFunctions.AddRange(extension.ValidateFunctions);
        MappingOptions.AddRange(extension.MappingOptions);
    }
}
