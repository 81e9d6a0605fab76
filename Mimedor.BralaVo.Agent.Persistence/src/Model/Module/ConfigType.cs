/*
 * XML enum of configuration value types. String is 0 and so the default.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    public enum ConfigType
    {
        [XmlEnum("string")]
        String,
        [XmlEnum("number")]
        Number,
        [XmlEnum("boolean")]
        Boolean

    }
}
