/*
 * Decorator plugin configuration that adds custom key/value metadata to the generic plugin
 * settings.
 */
using System.Collections.Generic;
using Mimedor.Configuration;

namespace Mimedor.SoftwareFactory.Configuration
{
    public interface IDecoratorConfig : IGenericPluginConfiguration
    {
        IEnumerable<IConfigValue> CustomMetadata { get; }
    }
}
