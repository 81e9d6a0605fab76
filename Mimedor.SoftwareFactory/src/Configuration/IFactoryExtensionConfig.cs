/*
 * Factory extension configuration: generic plugin settings plus an optional order and custom
 * key/value metadata.
 */
using System.Collections.Generic;
using Mimedor.Configuration;

namespace Mimedor.SoftwareFactory.Configuration
{
    public interface IFactoryExtensionConfig : IGenericPluginConfiguration
    {
        int? Order { get; }
        IEnumerable<IConfigValue> CustomMetadata { get; }
    }
}
