using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

/// <summary>
/// Package configuration for Module Packages, see the <c>release-module.yml</c> base script:
///
/// <code>
/// - template: shared/download-nuget-deps.yml@templates
///   parameters:
///     packageConfigFilePath: $(Agent.BuildDirectory)/SoftwareFactory/Modules/$(solutionName).ModuleBuilder/Package/Modules.config
///     targetPath: $(Agent.BuildDirectory)/Release
///     skipExe: true
///     includeReferencedModules: true
/// </code>
/// </summary>
public class PackageDecorator : IConfigurablePackageItem
{
    public const string ENABLED = "Enabled";

    public PackageDecorator()
    {
        // A missing enabled attribute leaves the decorator enabled, because this default is set
        // before attributes are read.
        Enabled = true;
    }

    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("enabled")]
    public bool Enabled { get; set; }
    
    [XmlArray("config")]
    [XmlArrayItem("add")]
    public List<ConfigurableKey> ConfigurationMetadata { get; set; }
    
    /// <summary>
    /// Unlike templates and factory extensions, no built-in entry is added here; only the metadata
    /// keys with their default values appear.
    /// </summary>
    public List<ConfigurableValue> GetConfigurableValues()
    {
        var result = new List<ConfigurableValue>();
        foreach (var item in ConfigurationMetadata)
        {
            result.Add(new ConfigurableValue(item.Key, item.DefaultValue, item.Description, item.Type));
        }
        return result;
    }
}
