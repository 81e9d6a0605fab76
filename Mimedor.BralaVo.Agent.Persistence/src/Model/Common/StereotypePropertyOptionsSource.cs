/*
 * XML enum of where property options come from. NotApplicable, written as "n/a", is 0 and so the
 * default.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public enum StereotypePropertyOptionsSource
{
    [XmlEnum("n/a")]
    NotApplicable,

    [XmlEnum("options")]
    Options,

    [XmlEnum("lookup-element")]
    LookupElement,

    [XmlEnum("nested-lookup")]
    NestedLookup,

    [XmlEnum("lookup-children")]
    LookupChildren,

    [XmlEnum("lookup-stereotype")]
    LookupStereotype,
}
