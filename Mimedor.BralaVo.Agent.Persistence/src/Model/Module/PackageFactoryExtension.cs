/*
 * Configures one factory extension in a module package: enabled state, an optional run order, and
 * extra configuration keys, all exposed as configurable values.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

/// <summary>
/// This object is used to configure the extension outputs resulting from utilizing the "bundle-module-factory-extensions" 
/// build script.
/// </summary>
public class PackageFactoryExtension : IConfigurablePackageItem
{
    public const string ORDER = "Order";

    public PackageFactoryExtension()
    {
        Enabled = true;
    }
    
    [XmlAttribute("id")]
    public string Id { get; set; }
    
    [XmlAttribute("enabled")]
    public bool Enabled { get; set; }
    
    [XmlElement("order")]
    public int? Order { get; set; }
    
    [XmlArray("config")]
    [XmlArrayItem("add")]
    public List<ConfigurableKey> ConfigurationMetadata { get; set; }
    
    /// <summary>
    /// Order comes first, as a number-typed value; a missing Order gives a null value, and Order 5
    /// gives "5". Metadata keys follow in declaration order. ConfigurationMetadata must be set.
    /// </summary>
    public List<ConfigurableValue> GetConfigurableValues()
    {
        var result = new List<ConfigurableValue>();
        result.Add(new ConfigurableValue(ORDER, Order?.ToString(), "Determines the Order in which to executes releative to other application processors", ConfigType.Number));
        foreach (var item in ConfigurationMetadata)
        {
            result.Add(new ConfigurableValue(item.Key, item.DefaultValue, item.Description, item.Type));
        }
        return result;
    }
}
