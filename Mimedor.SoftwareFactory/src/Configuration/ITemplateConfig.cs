/*
 * Template configuration extending generic plugin settings with a target role, target frameworks,
 * location in the project, file name and custom key/value metadata.
 */
using System.Collections.Generic;
using Mimedor.Configuration;

namespace Mimedor.SoftwareFactory.Configuration
{
    public interface ITemplateConfig : IGenericPluginConfiguration
    {
        string TargetRole { get; }
        IEnumerable<string> TargetFrameworks { get; }
        string LocationInProject { get; }
        string FileName { get; }
        IEnumerable<IConfigValue> CustomMetadata { get; }
    }
}
