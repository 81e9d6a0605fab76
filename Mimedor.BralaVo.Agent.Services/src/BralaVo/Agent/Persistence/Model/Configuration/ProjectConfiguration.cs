/*
 * Maps one project entry: id, name, parent folder id and relative location as attributes, with
 * comment and project type as elements, plus a stereotype list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using DirectoryInfo = System.IO.DirectoryInfo;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Configuration;

public class ProjectConfiguration
{
    /// <summary>
    /// XmlSerializer uses this parameterless constructor. Stereotypes has no initializer, so it is
    /// null on a newly created instance.
    /// </summary>
    public ProjectConfiguration()
    {
    }

    [XmlAttribute("id")]
    public string Id { get; set; }

    [XmlElement("comment")]
    public string Comment { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlAttribute("parentFolderId")]
    public string ParentFolderId { get; set; }

    [XmlAttribute("relativeLocation")]
    public string RelativeLocation { get; set; }

    [XmlElement("projectType")]
    public ProjectType ProjectType { get; set; }

    [XmlArray("stereotypes")]
    [XmlArrayItem("stereotype")]
    public List<StereotypePersistable> Stereotypes { get; set; }

}
