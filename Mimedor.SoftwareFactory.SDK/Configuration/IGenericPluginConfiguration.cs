using System.Collections.Generic;

namespace Mimedor.Configuration;

/// <summary>
/// A plug-in's configuration from its module, with the application's overrides applied.
/// </summary>
public interface IGenericPluginConfiguration
{
    string Id { get; }
    bool Enabled { get; }
    PluginConfigType Type { get; }
    IDictionary<string, string> GetSettings();
}
