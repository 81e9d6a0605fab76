using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

/// <summary>
/// One designer, designer settings file or package in a module, with its location relative to
/// the module folder and the designers it is aimed at.
/// </summary>
public class ModuleIndexEntry
{
    [XmlAttribute("type")]
    public ModuleIndexEntryType Type { get; set; }

    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlAttribute("location")]
    public string Location { get; set; }

    [XmlArray("targets")]
    [XmlArrayItem("target")]
    public ModuleIncludeTarget[] Targets { get; set; } = [];
}
