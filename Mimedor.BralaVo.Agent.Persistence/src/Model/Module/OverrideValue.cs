/*
 * Holds one key and value pair, stored as XML attributes.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

public class OverrideValue
{
    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to create instances while loading.
    /// </summary>
    public OverrideValue()
    {
    }

    public OverrideValue(string key, string value)
    {
        Key = key;
        Value = value;
    }

    [XmlAttribute("key")]
    public string Key { get; set; }

    [XmlAttribute("value")]
    public string Value { get; set; }
}
