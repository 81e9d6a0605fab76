/*
 * XML enum for child sort order. The numbers are explicit, so reordering the members does not
 * change the stored numeric values.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public enum SortChildrenOptions
{
    [XmlEnum("manually")]
    Manually = 0,

    [XmlEnum("by-type-then-manually")]
    SortByTypeThenManually = 1,

    [XmlEnum("by-type-then-by-name")]
    SortByTypeAndName = 2,

    [XmlEnum("by-name")]
    SortByName = 3,
}
