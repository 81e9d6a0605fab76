/*
 * A key/value pair whose two strings serialize as XML attributes named after the properties.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module
{
    public class CustomMetadata
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }
}
