/*
 * Identifies a project type by id and carries its property values as ProjectTypePropertyDTO
 * id/value pairs. ApplicationProjectDTO.ProjectType holds one, and Create shares the properties
 * list with its caller.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
{
    [DataContract]
    public class ProjectTypeDTO
    {
        public ProjectTypeDTO()
        {
            Id = null;
            Properties = null;
        }

        public static ProjectTypeDTO Create(string id, List<ProjectTypePropertyDTO> properties)
        {
            return new ProjectTypeDTO
            {
                Id = id,
                Properties = properties,
            };
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public List<ProjectTypePropertyDTO> Properties { get; set; }
    }
}
