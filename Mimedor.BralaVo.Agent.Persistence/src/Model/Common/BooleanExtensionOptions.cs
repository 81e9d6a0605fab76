/*
 * Three-state XML option. Inherit is 0, so an unset value means inherit rather than false.
 */
using System.Xml.Serialization;
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public enum BooleanExtensionOptions
    {
        [XmlEnum("inherit")]
        Inherit,
        [XmlEnum("true")]
        True,
        [XmlEnum("false")]
        False

    }
}
