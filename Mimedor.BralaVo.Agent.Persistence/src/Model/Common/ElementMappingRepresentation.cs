/*
 * Unknown has no XML name, so the serializer writes it under its member name. As value 0, it is
 * the default.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public enum ElementMappingRepresentation
{
    Unknown,

    [XmlEnum("data")]
    Data,

    [XmlEnum("invokable")]
    Invokable
}
