/*
 * XML enum of stereotype property value types. String is 0 and so the default; LookupType and
 * InternalLookup use hyphenated names.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public enum StereotypePropertyType
{
    [XmlEnum("string")]
    String,

    [XmlEnum("number")]
    Number,

    [XmlEnum("boolean")]
    Boolean,

    [XmlEnum("options")]
    Options,

    [XmlEnum("text")]
    Text,

    [XmlEnum("lookup-type")]
    LookupType,

    [XmlEnum("internal-lookup")]
    InternalLookup
}
