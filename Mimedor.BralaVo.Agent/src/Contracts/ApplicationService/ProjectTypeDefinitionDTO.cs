/*
 * Defines a project type: its id, display name, icon and the definitions of the properties it
 * supports. ProjectTypeDTO carries property values, while this type carries
 * ProjectTypePropertyDefinitionDTO entries with a name, a type and a default value; both kinds of
 * entry are keyed by an Id string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
{
    [DataContract]
    public class ProjectTypeDefinitionDTO
    {
        public ProjectTypeDefinitionDTO()
        {
            Id = null;
            Name = null;
            Icon = null;
            Properties = null;
        }

        public static ProjectTypeDefinitionDTO Create(string id, string name, IconDTO icon, List<ProjectTypePropertyDefinitionDTO> properties)
        {
            return new ProjectTypeDefinitionDTO
            {
                Id = id,
                Name = name,
                Icon = icon,
                Properties= properties,
            };
        }

        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public IconDTO Icon { get; set; }

        [DataMember]
        public List<ProjectTypePropertyDefinitionDTO> Properties { get; set; }
    }
}
