/*
 * XML enum of element kinds. NotApplicable is -1, so the default value 0 is Element, not "n/a".
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public enum ElementType
{
    [XmlEnum("n/a")]
    NotApplicable = -1,

    [XmlEnum("element")]
    Element,

    [XmlEnum("association")]
    Association,

    [XmlEnum("stereotype-definition")]
    StereotypeDefinition,

    [XmlEnum("stereotype-property")]
    StereotypeProperty
}
