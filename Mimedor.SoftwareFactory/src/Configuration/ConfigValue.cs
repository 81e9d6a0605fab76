/*
 * Read-only key and value pair holding one custom metadata setting for plugin configuration.
 */
using Mimedor.Configuration;

namespace Mimedor.SoftwareFactory.Configuration;

public class ConfigValue : IConfigValue
{
    public ConfigValue(string key, string value)
    {
        Key = key;
        Value = value;
    }

    public string Key { get; }
    public string Value { get; }
}
