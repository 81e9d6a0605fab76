/*
 * Holds one association type's designer settings, with separate settings for the source and target
 * ends and its own visual settings and macros. The interface sees the ends through explicit
 * members typed as IAssociationEndSettings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Designer settings for one association type and its two ends.
/// </summary>
public class AssociationSettingsPersistable : IAssociationSettings
{
    [XmlAttribute("specializationType")]
    public string SpecializationType { get; set; }

    [XmlAttribute("specializationTypeId")]
    public string SpecializationTypeId { get; set; }

    [XmlElement("comment")]
    public string Comment { get; set; }

    [XmlElement("icon")]
    public IconModelPersistable Icon { get; set; }

    [XmlElement("sourceEnd")]
    public AssociationEndSettingsPersistable SourceEnd { get; set; }

    [XmlElement("targetEnd")]
    public AssociationEndSettingsPersistable TargetEnd { get; set; }

    [XmlElement("visualSettings")]
    public AssociationVisualSettingsPersistable VisualSettings { get; set; }

    [XmlArray("macros")]
    [XmlArrayItem("macro")]
    public List<ElementMacroPersistable> Macros { get; set; } = new();

    /// <summary>
    /// Returns the same objects as the public properties. Either is null when its end element is
    /// missing from the file.
    /// </summary>
    IAssociationEndSettings IAssociationSettings.SourceEnd => SourceEnd;

    IAssociationEndSettings IAssociationSettings.TargetEnd => TargetEnd;

    /// <summary>
    /// For example "Association (id)", using the type name and then its id in brackets.
    /// </summary>
    public override string ToString() => $"{SpecializationType} ({SpecializationTypeId})";
}
