/*
 * Says what a matched element maps to: the target type, how its children are mapped, which mapping
 * settings to reuse and how a type reference is created.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// What a matched element is mapped to.
/// </summary>
public class ElementMappingMapToSettingPersistable
{
    [XmlAttribute("specializationType")]
    public string SpecializationType { get; set; }

    [XmlAttribute("specializationTypeId")]
    public string SpecializationTypeId { get; set; }

    /// <summary>
    /// A missing element reads as the enum's default value.
    /// </summary>
    [XmlElement("childMappingMode")]
    public ChildMappingMode ChildMappingMode { get; set; }

    [XmlElement("useMappingSettings")]
    public string UseMappingSettings { get; set; }

    [XmlElement("typeReferenceCreation")]
    public ElementMappingTypeCreationSettingPersistable TypeReferenceCreation { get; set; }
}
