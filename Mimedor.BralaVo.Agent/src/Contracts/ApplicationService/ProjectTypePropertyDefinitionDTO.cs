/*
 * Defines one property of a project type: its id, its name, a StereotypePropertyType and a default
 * value kept as a string.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
{
    [DataContract]
    public class ProjectTypePropertyDefinitionDTO
    {
        public ProjectTypePropertyDefinitionDTO()
        {
            Id = null;
            Name = null;
            DefaultValue = null;
        }

        public static ProjectTypePropertyDefinitionDTO Create(string id, string name, StereotypePropertyType type, string defaultValue)
        {
            return new ProjectTypePropertyDefinitionDTO
            {
                Id = id,
                Name = name,
                Type = type,
                DefaultValue = defaultValue
            };
        }

        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// Not reset in the constructor, so it keeps its type's default unless Create or the setter
        /// assigns it.
        /// </summary>
        [DataMember]
        public StereotypePropertyType Type { get; set; }
        [DataMember]
        public string DefaultValue { get; set; }
    }
}
