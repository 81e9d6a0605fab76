/*
 * Read-only decorator configuration with an id, an enabled flag and custom metadata, reported as
 * PluginConfigType.Decorator.
 */
using System.Collections.Generic;
using Mimedor.Configuration;

namespace Mimedor.SoftwareFactory.Configuration;

public class DecoratorConfig : IDecoratorConfig
{
    public DecoratorConfig(string id, bool enabled, IEnumerable<IConfigValue> customMetadata)
    {
        Id = id;
        Enabled = enabled;
        CustomMetadata = customMetadata;
    }

    public string Id { get; }
    public bool Enabled { get; }
    public PluginConfigType Type => PluginConfigType.Decorator;
    public IEnumerable<IConfigValue> CustomMetadata { get; }

    /// <summary>
    /// Builds a new dictionary on each call; a repeated key in the metadata makes Add throw, and a
    /// null CustomMetadata fails in the foreach.
    /// </summary>
    public IDictionary<string, string> GetSettings()
    {
        var settings = new Dictionary<string, string>();
        foreach (var customMetadata in CustomMetadata)
        {
            settings.Add(customMetadata.Key, customMetadata.Value);
        }

        return settings;
    }
}
