/*
 * Describes a configuration element with lists of projects, roles, folders, project types and
 * stereotype definitions. Each list is initialized empty, so a missing element leaves an empty
 * list rather than null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Configuration;

public class ApplicationConfiguration
{
    [XmlArray("projects")]
    [XmlArrayItem("project")]
    public List<ProjectConfiguration> Projects { get; set; } = [];

    [XmlArray("roles")]
    [XmlArrayItem("role")]
    public List<RoleConfig> Roles { get; set; } = [];

    [XmlArray("folders")]
    [XmlArrayItem("folder")]
    public List<Folder> Folders { get; set; } = [];

    [XmlArray("projectTypes")]
    [XmlArrayItem("projectType")]
    public List<ProjectTypeDefinition> ProjectTypes { get; set; } = [];

    [XmlArray("stereotypeDefinitions")]
    [XmlArrayItem("stereotypeDefinition")]
    public List<StereotypeDefinitionPersistable> StereotypeDefinitions { get; set; } = [];

    /// <summary>
    /// True when any role lacks a projectId value; an empty Roles list gives false.
    /// </summary>
    public bool HasUnassignedRoles()
    {
        return Roles.Any(x => x.ProjectId == null);
    }
}
