/*
 * Unknown has no XML name and, as value 0, is the default for this mapping source.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public enum MappingMapFrom
{
    Unknown,

    [XmlEnum("root")]
    RootElement,

    [XmlEnum("children")]
    ChildElements
}
