/*
 * XML enum for field accessibility. Unknown is 0 and so the default; the other four each have
 * their own XML name.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public enum FieldAccessibilityMode
{
    [XmlEnum("unknown")]
    Unknown,
    [XmlEnum("optional")]
    Optional,
    [XmlEnum("required")]
    Required,
    [XmlEnum("disabled")]
    Disabled,
    [XmlEnum("hidden")]
    Hidden,
}
