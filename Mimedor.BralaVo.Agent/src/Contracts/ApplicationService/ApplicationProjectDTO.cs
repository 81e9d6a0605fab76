/*
 * Describes a project inside an application: id, comment, name, relative location, the id of its
 * parent folder, its project type with property values, and its stereotypes. The parent is
 * referenced by the ParentFolderId string rather than by an object reference.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
{
    [DataContract]
    public class ApplicationProjectDTO
    {
        public ApplicationProjectDTO()
        {
            Id = null;
            Comment = null;
            Name = null;
            RelativeLocation = null;
            ParentFolderId = null;
            ProjectType = null;
            Stereotypes = null;
        }

        /// <summary>
        /// Both projectType and stereotypes are stored as references, so the DTO and the caller
        /// share the same ProjectTypeDTO and the same list.
        /// </summary>
        public static ApplicationProjectDTO Create(string id, string comment, string name, string relativeLocation, string parentFolderId, ProjectTypeDTO projectType, List<StereotypeDTO> stereotypes)
        {
            return new ApplicationProjectDTO
            {
                Id = id,
                Comment = comment,
                Name = name,
                RelativeLocation = relativeLocation,
                ParentFolderId = parentFolderId,
                ProjectType = projectType,
                Stereotypes = stereotypes
            };
        }

        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Comment { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string RelativeLocation { get; set; }
        [DataMember]
        public string ParentFolderId { get; set; }
        [DataMember]
        public ProjectTypeDTO ProjectType { get; set; }
        [DataMember]
        public List<StereotypeDTO> Stereotypes { get; set; }
    }
}
