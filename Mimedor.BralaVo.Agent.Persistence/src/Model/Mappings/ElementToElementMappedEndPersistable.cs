/*
 * Describes one mapped end of an element-to-element mapping: an expression, the path of targets it
 * writes to, and the sources it reads from.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Mappings;

public class ElementToElementMappedEndPersistable : IElementToElementMappedEndPersistable
{
    [XmlElement("expression")]
    public string MappingExpression { get; set; }

    [XmlArray("path")]
    [XmlArrayItem("target")]
    public List<MappedPathTargetPersistable> TargetPath { get; set; }

    [XmlArray("sources")]
    [XmlArrayItem("source")]
    public List<ElementToElementMappedEndSourcePersistable> Sources { get; set; }

    /// <summary>
    /// The explicit interface members return the same concrete lists as the public properties, so
    /// interface readers see later edits to them; a null list is returned as null.
    /// </summary>
    IEnumerable<IMappedPathTargetPersistable> IElementToElementMappedEndPersistable.TargetPath => TargetPath;

    IEnumerable<IElementToElementMappedEndSourcePersistable> IElementToElementMappedEndPersistable.Sources => Sources;
}
