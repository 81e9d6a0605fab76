/*
 * A module's configuration: its id and version strings, with the template, decorator and factory
 * extension configurations it declares, each exposed as a sequence.
 */
using System.Collections.Generic;

namespace Mimedor.SoftwareFactory.Configuration
{
    public interface IMimedorModuleConfig
    {
        string Id { get; }
        string Version { get; }
        IEnumerable<ITemplateConfig> Templates { get; }
        IEnumerable<IDecoratorConfig> Decorators { get; }
        IEnumerable<IFactoryExtensionConfig> FactoryExtensions { get; }
    }
}
