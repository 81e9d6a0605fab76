/*
 * Describes a designer settings file reference in XML with its targets, placing the installed copy
 * in the designer folder and naming it by Id.
 */
using System.Xml.Serialization;
using Mimedor.BralaVo.CrossPlatform.IO;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

public class ModuleDesignerSettingsIncludeReference
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlAttribute("src")]
    public string Src { get; set; }

    /// <summary>
    /// Serialized as a targets element containing one target element per entry.
    /// </summary>
    [XmlArray("targets")]
    [XmlArrayItem("target")]
    public ModuleIncludeTarget[] Targets { get; set; }

    /// <summary>
    /// Not serialized; GetAbsolutePath combines it with the relative path, so it must be set first.
    /// </summary>
    [XmlIgnore]
    public string DirectoryPath { get; set; }

    public string GetFileName()
    {
        return $"{Id}.designer.settings";
    }

    public string GetAbsolutePath()
    {
        return Path.Combine(DirectoryPath, GetRelativePath());
    }

    public string GetRelativePath()
    {
        return Path.Combine(ModuleConfigurationPersistable.DESIGNER_FOLDER, GetFileName());
    }
}
