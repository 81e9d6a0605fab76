/*
 * XML enum for choosing several components in a group or only one. AllowSelectMultiple is 0 and so
 * the default.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;

public enum ComponentGroupSelectionMode
{
    [XmlEnum(Name = "allow-multiple")]
    AllowSelectMultiple,

    [XmlEnum(Name = "allow-single-only")]
    AllowSingleOnly
}
