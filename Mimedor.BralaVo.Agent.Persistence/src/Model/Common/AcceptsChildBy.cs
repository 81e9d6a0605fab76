/*
 * XML enum for accepting a child by type or by function. Type is 0 and so the default.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public enum AcceptsChildBy
    {
        [XmlEnum("type")]
        Type,
        [XmlEnum("function")]
        Function
    }
}
