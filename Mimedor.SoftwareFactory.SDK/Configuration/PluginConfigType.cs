namespace Mimedor.Configuration;

/// <summary>
/// The kind of plug-in a configuration entry belongs to.
/// </summary>
public enum PluginConfigType
{
    Template,
    Decorator,
    FactoryExtension
}
