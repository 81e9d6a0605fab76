using System.Collections.Generic;

namespace Mimedor.Plugins;

/// <summary>
/// A plug-in that takes its settings from the module configuration.
/// </summary>
public interface ISupportsConfiguration
{
    void Configure(IDictionary<string, string> settings);
}
