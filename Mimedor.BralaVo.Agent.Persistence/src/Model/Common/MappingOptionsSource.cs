/*
 * Unknown has no XML name and, as value 0, is the default for this options source.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public enum MappingOptionsSource
{
    Unknown,

    [XmlEnum("elements-of-type")]
    ElementsOfType,

    [XmlEnum("lookup-element")]
    LookupElement
}
