/*
 * XML enum for when a stereotype is applied. ApplyManually is 0 and so the default.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public enum StereotypeApplyMode
{
    [XmlEnum("manually")]
    ApplyManually,

    [XmlEnum("on-create")]
    ApplyOnElementCreated,

    [XmlEnum("always")]
    ApplyAlways
}
