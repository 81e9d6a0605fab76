/*
 * Extends ContextMenuOption with a stereotype type, given by name and id, and an AllowMultiple
 * flag that stays true unless the file sets it.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public class StereotypeCreationOption : ContextMenuOption
{
    [XmlElement("specializationType")]
    public string SpecializationType { get; set; }

    [XmlElement("specializationTypeId")]
    public string SpecializationTypeId { get; set; }

    /// <summary>
    /// Defaults to true, as on ElementCreationOption.
    /// </summary>
    [XmlElement("allowMultiple")]
    public bool AllowMultiple { get; set; } = true;
}
