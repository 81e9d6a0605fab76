using Mimedor.Templates;

namespace Mimedor.Plugins.FactoryExtensions;

/// <summary>
/// A factory extension called for each template instance as it is registered.
/// </summary>
public interface ITemplateLifeCycle
{
    void PostCreation(ITemplate template);
    void PostConfiguration(ITemplate template);
}
