using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// Opens the mapping of the given mapping type.
/// </summary>
public class MappingOption : ContextMenuOption
{
    [XmlElement("mappingType")]
    public string MappingType { get; set; }

    [XmlElement("mappingTypeId")]
    public string MappingTypeId { get; set; }
}
