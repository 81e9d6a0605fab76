namespace Mimedor.Configuration;

/// <summary>
/// Reads plug-in configuration by id; an id with no entry gets an enabled default.
/// </summary>
public interface IPluginConfigurationReader
{
    IGenericPluginConfiguration GetConfig(string id, PluginConfigType type);
}
