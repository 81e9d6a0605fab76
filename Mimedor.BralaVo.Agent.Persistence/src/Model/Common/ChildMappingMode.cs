/*
 * XML enum choosing whether a child mapping maps to the child or traverses it.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public enum ChildMappingMode
    {
        [XmlEnum("map-to-child")]
        MapToChild,

        [XmlEnum("traverse")]
        Traverse
    }
}
