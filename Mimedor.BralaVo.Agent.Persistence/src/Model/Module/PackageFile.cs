/*
 * Names one file in a package by its source path, whether it is inspected, which defaults to true,
 * and a list of type filters that starts empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

public class PackageFile
{
    public PackageFile()
    {
        TypeFilters = [];
    }

    [XmlAttribute("src")]
    public string Src { get; set; }

    [XmlAttribute("inspect")]
    public bool Inspect { get; set; } = true;

    [XmlArray("filters")]
    [XmlArrayItem("type")]
    public List<string> TypeFilters { get; set; }
}
