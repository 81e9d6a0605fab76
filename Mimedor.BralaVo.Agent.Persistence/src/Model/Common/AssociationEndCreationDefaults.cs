/*
 * Holds default flags for a newly created association end, written as XML attributes; navigable
 * defaults to true, the others to false.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public class AssociationEndCreationDefaults
{
    [XmlAttribute("isNullable")]
    public bool IsNullable { get; set; }
    [XmlAttribute("isCollection")]
    public bool IsCollection { get; set; }
    [XmlAttribute("isNavigable")]
    public bool IsNavigable { get; set; } = true;
}
