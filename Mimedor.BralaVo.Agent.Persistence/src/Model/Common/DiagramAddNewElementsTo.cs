/*
 * XML enum for where a diagram places new elements. Package is 0 and so the default.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

public enum DiagramAddNewElementsTo
{
    [XmlEnum(Name = "Package")]
    Package,

    [XmlEnum(Name = "Self")]
    Self
}
