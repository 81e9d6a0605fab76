using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Designer settings for one package type.
/// </summary>
public class PackageSettingsPersistable
{
    [XmlAttribute("specializationType")]
    public string SpecializationType { get; set; }

    [XmlAttribute("specializationTypeId")]
    public string SpecializationTypeId { get; set; }

    [XmlElement("comment")]
    public string Comment { get; set; }

    [XmlElement("defaultName")]
    public string DefaultName { get; set; }

    [XmlElement("icon")]
    public IconModelPersistable Icon { get; set; }

    [XmlElement("sortChildren")]
    public SortChildrenOptions? SortChildren { get; set; }

    public bool ShouldSerializeSortChildren() => SortChildren.HasValue;

    [XmlArray("acceptedChildren")]
    [XmlArrayItem("type")]
    public List<TypeOrderPersistable> TypeOrder { get; set; } = new();

    [XmlArray("contextMenuOptions")]
    [XmlArrayItem("option")]
    public List<ContextMenuOption> ContextMenuOptions { get; set; } = new();

    [XmlArray("requiredPackages")]
    [XmlArrayItem("package")]
    public List<string> RequiredPackages { get; set; } = new();

    [XmlArray("macros")]
    [XmlArrayItem("macro")]
    public List<ElementMacroPersistable> Macros { get; set; } = new();

    [XmlArray("childElementSettings")]
    [XmlArrayItem("childElementSetting")]
    public List<ElementSettingPersistable> ChildElementSettings { get; set; } = new();

    [XmlArray("childElementExtensions")]
    [XmlArrayItem("elementExtension")]
    public List<ElementSettingExtensionPersistable> ChildElementExtensions { get; set; } = new();

    /// <summary>
    /// Adds the type to the accepted children before the first entry with a higher Order, so the
    /// list stays in Order.
    /// </summary>
    public void AddType(TypeOrderPersistable type) => ElementSettingPersistable.AddType(TypeOrder, type);

    /// <summary>
    /// Applies the child element extensions to the child element settings they target, looking in
    /// this package's children first and then anywhere in <paramref name="designerSettings"/>, then
    /// lets each child apply its own. Extensions whose target is not found are skipped.
    /// </summary>
    public void ApplyChildExtensions(DesignerSettingsPersistable designerSettings) =>
        ElementSettingPersistable.ApplyChildExtensions(ChildElementExtensions, ChildElementSettings, designerSettings);

    public override string ToString() => $"{SpecializationType} ({SpecializationTypeId})";
}
