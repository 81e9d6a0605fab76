/*
 * Read-only factory extension configuration with an id, an enabled flag, an optional order and
 * custom metadata, reported as PluginConfigType.FactoryExtension.
 */
using System.Collections.Generic;
using Mimedor.Configuration;

namespace Mimedor.SoftwareFactory.Configuration;

public class FactoryExtensionConfig : IFactoryExtensionConfig
{
    public FactoryExtensionConfig(string id, bool enabled, int? order, IEnumerable<IConfigValue> customMetadata)
    {
        Id = id;
        Enabled = enabled;
        Order = order;
        CustomMetadata = customMetadata;
    }

    public string Id { get; }
    public bool Enabled { get; }
    public PluginConfigType Type => PluginConfigType.FactoryExtension;
    public int? Order { get; }
    public IEnumerable<IConfigValue> CustomMetadata { get; }

    public IDictionary<string, string> GetSettings()
    {
        var settings = new Dictionary<string, string>();
        // Order goes in first under the key "Order", with a null value when no order is set.
        // Custom metadata keyed "Order", or any repeated key, makes Add throw.
        settings.Add("Order", Order?.ToString());
        foreach (var customMetadata in CustomMetadata)
        {
            settings.Add(customMetadata.Key, customMetadata.Value);
        }

        return settings;
    }
}
