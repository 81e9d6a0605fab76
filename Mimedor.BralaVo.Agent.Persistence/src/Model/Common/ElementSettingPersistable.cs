using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Designer settings for one element type. Child element settings use the same type, so settings
/// nest to any depth. Null flags are left out of the file.
/// </summary>
public class ElementSettingPersistable : IElementSettings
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

    [XmlElement("icon")]
    public IconModelPersistable Icon { get; set; }

    [XmlElement("expandedIcon")]
    public IconModelPersistable ExpandedIcon { get; set; }

    [XmlElement("iconFunction")]
    public string IconFunction { get; set; }

    [XmlElement("saveAsOwnFile")]
    public bool SaveAsOwnFile { get; set; }

    [XmlElement("displayFunction")]
    public string DisplayFunction { get; set; }

    [XmlArray("validateFunctions")]
    [XmlArrayItem("function")]
    public List<string> ValidateFunctions { get; set; } = new();

    [XmlElement("allowAbstract")]
    public bool? AllowAbstract { get; set; }

    public bool ShouldSerializeAllowAbstract() => AllowAbstract.HasValue;

    [XmlElement("allowStatic")]
    public bool? AllowStatic { get; set; }

    public bool ShouldSerializeAllowStatic() => AllowStatic.HasValue;

    [XmlElement("allowRename")]
    public bool AllowRename { get; set; }

    [XmlElement("nameMustBeUnique")]
    public bool NameMustBeUnique { get; set; }

    [XmlElement("allowGenericTypes")]
    public bool? AllowGenericTypes { get; set; }

    public bool ShouldSerializeAllowGenericTypes() => AllowGenericTypes.HasValue;

    [XmlElement("allowMapping")]
    public bool? AllowMapping { get; set; }

    public bool ShouldSerializeAllowMapping() => AllowMapping.HasValue;

    [XmlElement("allowSorting")]
    public bool? AllowSorting { get; set; }

    public bool ShouldSerializeAllowSorting() => AllowSorting.HasValue;

    [XmlElement("sortChildren")]
    public SortChildrenOptions? SortChildren { get; set; }

    public bool ShouldSerializeSortChildren() => SortChildren.HasValue;

    [XmlElement("allowTypeReference")]
    public bool? AllowTypeReference { get; set; }

    public bool ShouldSerializeAllowTypeReference() => AllowTypeReference.HasValue;

    [XmlElement("allowFindInView")]
    public bool? AllowFindInView { get; set; }

    public bool ShouldSerializeAllowFindInView() => AllowFindInView.HasValue;

    [XmlElement("allowSetValue")]
    public bool? AllowSetValue { get; set; }

    public bool ShouldSerializeAllowSetValue() => AllowSetValue.HasValue;

    [XmlElement("allowConvertToType")]
    public bool? AllowConvertToType { get; set; }

    public bool ShouldSerializeAllowConvertToType() => AllowConvertToType.HasValue;

    [XmlArray("acceptedChildren")]
    [XmlArrayItem("type")]
    public List<TypeOrderPersistable> TypeOrder { get; set; } = new();

    [XmlElement("typeReferenceSetting")]
    public TypeReferenceSettingPersistable TypeReferenceSetting { get; set; }

    [XmlElement("diagramSettings")]
    public DiagramSettings DiagramSettings { get; set; }

    [XmlElement("visualSettings")]
    public ElementVisualSettingsPersistable VisualSettings { get; set; }

    [XmlArray("macros")]
    [XmlArrayItem("macro")]
    public List<ElementMacroPersistable> Macros { get; set; } = new();

    [XmlArray("childElementSettings")]
    [XmlArrayItem("childElementSetting")]
    public List<ElementSettingPersistable> ChildElementSettings { get; set; } = new();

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

    /// <summary>
    /// Adds the type to the accepted children before the first entry with a higher Order, so the
    /// list stays in Order.
    /// </summary>
    public void AddType(TypeOrderPersistable type) => AddType(TypeOrder, type);

    /// <summary>
    /// Inserts the type before the first entry of <paramref name="typeOrder"/> with a higher Order;
    /// package settings keep their accepted children the same way.
    /// </summary>
    internal static void AddType(List<TypeOrderPersistable> typeOrder, TypeOrderPersistable type)
    {
        var index = typeOrder.FindIndex(x => x.Order > type.Order);
        typeOrder.Insert(index < 0 ? typeOrder.Count : index, type);
    }

    /// <summary>
    /// Merges an extension from another designer settings file into these settings. The lists
    /// grow; nothing is taken away. Child element extensions are kept and applied later by
    /// <see cref="ApplyChildExtensions"/>. A child type that is already accepted throws.
    /// </summary>
    public void AdjustFromExtension(ElementSettingExtensionPersistable extension)
    {
        foreach (var type in extension.TypeOrder)
        {
            if (TypeOrder.Any(x => x.Equals(type)))
            {
                throw new System.Exception(
                    $"ElementSettings [{SpecializationType}] already has a TypeOrder option with SpecializationType [{type}].");
            }

            AddType(type);
        }

        foreach (var contextMenuOption in extension.ContextMenuOptions)
        {
            ContextMenuOption.InsertByOrder(ContextMenuOptions, contextMenuOption);
        }

        foreach (var trait in extension.Implements.Where(t => Implements.All(x => x.Id != t.Id)))
        {
            Implements.Add(trait);
        }

        ValidateFunctions.AddRange(extension.ValidateFunctions);
        Macros.AddRange(extension.Macros);
        MappingSettings.AddRange(extension.MappingSettings);
        MappingOptions.AddRange(extension.MappingOptions);
        ChildElementExtensions.AddRange(extension.ChildElementExtensions);
    }

    /// <summary>
    /// Applies the child element extensions to the child element settings they target, looking in
    /// this setting's children first and then anywhere in <paramref name="designerSettings"/>, then
    /// does the same for each child. Extensions whose target is not found are skipped.
    /// </summary>
    public void ApplyChildExtensions(DesignerSettingsPersistable designerSettings) =>
        ApplyChildExtensions(ChildElementExtensions, ChildElementSettings, designerSettings);

    /// <summary>
    /// Applies <paramref name="extensions"/> to their targets among <paramref name="children"/>, or
    /// else anywhere in <paramref name="designerSettings"/>, then lets each child apply its own;
    /// package settings apply theirs the same way.
    /// </summary>
    internal static void ApplyChildExtensions(List<ElementSettingExtensionPersistable> extensions,
        List<ElementSettingPersistable> children, DesignerSettingsPersistable designerSettings)
    {
        foreach (var extension in extensions)
        {
            var target = children.FirstOrDefault(x => x.SpecializationTypeId == extension.SpecializationTypeId)
                         ?? designerSettings.GetElementSettings(extension.SpecializationTypeId);
            target?.AdjustFromExtension(extension);
        }

        foreach (var childElementSetting in children)
        {
            childElementSetting.ApplyChildExtensions(designerSettings);
        }
    }

    public override string ToString() => $"{SpecializationType} ({SpecializationTypeId})";
}
