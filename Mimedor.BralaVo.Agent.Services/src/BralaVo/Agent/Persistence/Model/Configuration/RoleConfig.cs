/*
 * Maps a role with name and projectId attributes and a comment element. The explicit parameterless
 * constructor keeps the class usable by XmlSerializer alongside the three-argument constructor.
 */
using System.Xml.Serialization;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Configuration;

public class RoleConfig
{
    public RoleConfig()
    {
    }

    public RoleConfig(string name, string comment, string projectId)
    {
        Name = name;
        Comment = comment;
        ProjectId = projectId;
    }

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlElement("comment")]
    public string Comment { get; set; }

    [XmlAttribute("projectId")]
    public string ProjectId { get; set; }
}
