/*
 * Configures one template shipped in a module package: whether it is enabled, the project roles it
 * targets, where its output goes and what it is named, plus extra configuration keys.
 * GetConfigurableValues turns these into configurable values keyed by the constants below, and
 * GetTargetRoles breaks the role text into separate role names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

/// <summary>
/// This object is used to configure the template outputs resulting from utilizing the "bundle-module-templates" build
/// script on the Module package.
/// </summary>
public class ModuleTemplate : IConfigurablePackageItem
{
    public const string ROLE = "Target Role";
    public const string LOCATION = "Location";
    public const string FILENAME = "Filename";

    public ModuleTemplate()
    {
        // A template is enabled unless the XML sets enabled to false, since an absent attribute
        // leaves this default in place.
        Enabled = true;
    }
    
    [XmlAttribute("id")]
    public string Id { get; set; }
    
    [XmlAttribute("enabled")]
    public bool Enabled { get; set; }
    
    [XmlAttribute("externalReference")]
    public string ExternalReference { get; set; }
    
    [XmlElement("targetFrameworks")]
    public string TargetFrameworks { get; set; }
    
    [XmlElement("role")]
    public string TargetRole { get; set; }
    
    [XmlElement("location")]
    public string LocationInProject { get; set; }
    
    [XmlElement("filename")]
    public string FileName { get; set; }
    
    /// <summary>
    /// No default list is created, so GetConfigurableValues needs this to be set, either by loading
    /// or by the caller.
    /// </summary>
    [XmlArray("config")]
    [XmlArrayItem("add")]
    public List<ConfigurableKey> ConfigurationMetadata { get; set; }
    
    /// <summary>
    /// Role, location and filename always come first, then each metadata key in declaration order, carrying
    /// its default value.
    /// </summary>
    public List<ConfigurableValue> GetConfigurableValues()
    {
        var result = new List<ConfigurableValue>();
        result.Add(new ConfigurableValue(ROLE, TargetRole, "Which 'project role' this template targets. This determines where the outputs of the template will be installed.", ConfigType.String));
        result.Add(new ConfigurableValue(LOCATION, LocationInProject, "Location within the project where the outputs of the template will be placed.", ConfigType.String));
        result.Add(new ConfigurableValue(FILENAME, FileName, "Pattern for the outputs file name.", ConfigType.String));
        foreach (var item in ConfigurationMetadata)
        {
            result.Add(new ConfigurableValue(item.Key, item.DefaultValue, item.Description, item.Type));
        }
        return result;
    }
    
    /// <summary>
    /// Matching is exact and case-sensitive against the trimmed role names.
    /// </summary>
    public bool TargetsRole(string role) => GetTargetRoles().Contains(role);
    
    /// <summary>
    /// Roles may be separated by comma, semicolon or pipe, and empty pieces are dropped before
    /// trimming. For example, "Api; Domain|" gives ["Api", "Domain"]. TargetRole must not be null.
    /// </summary>
    public string[] GetTargetRoles() => TargetRole.Split([',', ';', '|'], StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray();
}
