/*
 * XML enum for naming metadata. Values start at 1, so the default value 0 matches no member.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model;

public enum MetadataNamingConvention
{
    [XmlEnum("use-id-as-name")]
    UseIdAsName = 1,

    [XmlEnum("use-element-name")]
    UseElementName = 2,
}
