/*
 * Names a role with a comment and the id of the project it relates to, linked by the ProjectId
 * string rather than by reference. All three strings start null, and Create sets them together.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
    {
    [DataContract]
    public class ProjectRolesDTO
    {
        public ProjectRolesDTO()
        {
            Name = null;
            Comment = null;
            ProjectId = null;
        }

        public static ProjectRolesDTO Create(
            string name, 
            string comment, 
            string projectId)
        {
            return new()
            {
                Name = name,
                Comment = comment,
                ProjectId = projectId
            };
        }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Comment { get; set; }
        [DataMember]
        public string ProjectId { get; set; }
    }
    }
