/*
 * Describes a designer file reference in XML and computes its paths: the installed copy sits in
 * the designer folder named by Id, and the source is Src, relative to DirectoryPath.
 */
using System.Xml.Serialization;
using Mimedor.BralaVo.CrossPlatform.IO;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

public class ModuleDesignerIncludeReference
{
    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlAttribute("src")]
    public string Src { get; set; }

    /// <summary>
    /// Not serialized; it must be set before GetAbsolutePath or GetSourceFile combines paths with
    /// it.
    /// </summary>
    [XmlIgnore]
    public string DirectoryPath { get; set; }

    public string GetAbsolutePath()
    {
        return Path.Combine(DirectoryPath, GetRelativePath());
    }

    public string GetRelativePath()
    {
        return Path.Combine(ModuleConfigurationPersistable.DESIGNER_FOLDER, GetFileName());
    }

    /// <summary>
    /// Names the file by Id, for example "core" gives "core.designer.config".
    /// </summary>
    public string GetFileName()
    {
        return $"{Id}.designer.config";
    }

    public string GetSourceFile()
    {
        return Path.Combine(DirectoryPath, Src);
    }
}
