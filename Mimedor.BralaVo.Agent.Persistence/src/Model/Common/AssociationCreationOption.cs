/*
 * Context menu option that creates an association, with its type, default name and the defaults
 * applied to each end.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public class AssociationCreationOption : ContextMenuOption
{
    [XmlElement("specializationType")]
    public string SpecializationType { get; set; }

    [XmlElement("specializationTypeId")]
    public string SpecializationTypeId { get; set; }

    [XmlElement("defaultName")]
    public string DefaultName { get; set; }

    /// <summary>
    /// Defaults to true, as on ElementCreationOption.
    /// </summary>
    [XmlElement("allowMultiple")]
    public bool AllowMultiple { get; set; } = true;

    /// <summary>
    /// Either end's defaults element may be absent, and then this property is null.
    /// </summary>
    [XmlElement("sourceEndDefaults")]
    public AssociationEndCreationDefaults SourceEndDefaults { get; set; }

    [XmlElement("targetEndDefaults")]
    public AssociationEndCreationDefaults TargetEndDefaults { get; set; }
}
