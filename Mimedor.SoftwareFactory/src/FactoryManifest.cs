/*
 * Describes the XML manifest: a root manifest element with an assemblies list of assembly entries,
 * each giving a name, a folder and a filters list of type strings. The constructors create empty
 * lists, so an absent element yields an empty list instead of null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory;

[XmlRoot("manifest")]
public class FactoryManifest
{
    public FactoryManifest()
    {
        Assemblies = new List<Library>();
    }

    [XmlArray("assemblies")]
    [XmlArrayItem("assembly")]
    public List<Library> Assemblies { get; set; }
}

public class Library
{
    public Library()
    {
        TypeFilters = new List<string>();
    }

    [XmlElement("name")]
    public string AssemblyName { get; set; }

    [XmlElement("folder")]
    public string FolderName { get; set; }

    [XmlArray("filters")]
    [XmlArrayItem("type")]
    public List<string> TypeFilters { get; set; }
}
