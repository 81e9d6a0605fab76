/*
 * Describes one source feeding a mapped end: an identifier used within the mapping expression, the
 * mapping type by name and id, and the path of targets leading to the source value.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Mappings;

public class ElementToElementMappedEndSourcePersistable : IElementToElementMappedEndSourcePersistable
{
    [XmlAttribute("identifier")]
    public string ExpressionIdentifier { get; set; }

    [XmlAttribute("mappingType")]
    public string MappingType { get; set; }

    [XmlAttribute("mappingTypeId")]
    public string MappingTypeId { get; set; }

    [XmlArray("path")]
    [XmlArrayItem("target")]
    public List<MappedPathTargetPersistable> Path { get; set; }

    IEnumerable<IMappedPathTargetPersistable> IElementToElementMappedEndSourcePersistable.Path => Path;
}
