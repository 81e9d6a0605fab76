/*
 * Holds one setting as a key and a value, both written as XML attributes.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model;

public class ApplicationCreationSetting
{
    [XmlAttribute("key")]
    public string Key { get; set; }

    [XmlAttribute("value")]
    public string Value { get; set; }
}
