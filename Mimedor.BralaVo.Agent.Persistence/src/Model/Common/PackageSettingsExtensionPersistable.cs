using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Additions that one designer settings file makes to a package type defined in another. They are
/// merged into the package settings when the designer's settings are built.
/// </summary>
public class PackageSettingsExtensionPersistable
{
    [XmlAttribute("specializationTypeId")]
    public string SpecializationTypeId { get; set; }

    [XmlArray("acceptedChildren")]
    [XmlArrayItem("type")]
    public List<TypeOrderPersistable> TypeOrder { get; set; } = new();

    [XmlArray("contextMenuOptions")]
    [XmlArrayItem("option")]
    public List<ContextMenuOption> ContextMenuOptions { get; set; } = new();

    [XmlArray("macros")]
    [XmlArrayItem("macro")]
    public List<ElementMacroPersistable> Macros { get; set; } = new();

    [XmlArray("childElementExtensions")]
    [XmlArrayItem("elementExtension")]
    public List<ElementSettingExtensionPersistable> ChildElementExtensions { get; set; } = new();
}
