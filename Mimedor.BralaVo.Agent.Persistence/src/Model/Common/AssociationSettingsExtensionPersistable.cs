using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Additions that one designer settings file makes to an association type defined in another.
/// </summary>
public class AssociationSettingsExtensionPersistable
{
    [XmlAttribute("specializationType")]
    public string SpecializationType { get; set; }

    [XmlAttribute("specializationTypeId")]
    public string SpecializationTypeId { get; set; }

    /// <summary>
    /// The extended type's name, used in error messages.
    /// </summary>
    [XmlIgnore]
    public string Name => SpecializationType;

    [XmlArray("macros")]
    [XmlArrayItem("macro")]
    public List<ElementMacroPersistable> Macros { get; set; } = new();

    [XmlElement("sourceEnd")]
    public AssociationEndSettingsExtensionPersistable SourceEndExtension { get; set; }

    [XmlElement("targetEnd")]
    public AssociationEndSettingsExtensionPersistable TargetEndExtension { get; set; }

    public override string ToString() => Name;
}
