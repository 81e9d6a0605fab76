/*
 * XML enum of which elements a stereotype targets. ElementsOfType, written "of-type", is the
 * default.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public enum StereotypeTargetMode
{
    [XmlEnum("of-type")]
    ElementsOfType,

    [XmlEnum("that-reference")]
    ElementsThatReference,

    [XmlEnum("all")]
    AllElements,

    [XmlEnum("filter-function")]
    TargetFilterFunction
}
