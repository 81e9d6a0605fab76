/*
 * A single property value of a project type, as an id and a string value. The value is kept as
 * text whatever type ProjectTypePropertyDefinitionDTO declares for that property.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
{
    [DataContract]
    public class ProjectTypePropertyDTO
    {
        public ProjectTypePropertyDTO()
        {
            Id = null;
            Value = null;
        }

        public static ProjectTypePropertyDTO Create(string id, string value)
        {
            return new ProjectTypePropertyDTO
            {
                Id = id,
                Value = value,
            };
        }

        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Value { get; set; }
    }
}
