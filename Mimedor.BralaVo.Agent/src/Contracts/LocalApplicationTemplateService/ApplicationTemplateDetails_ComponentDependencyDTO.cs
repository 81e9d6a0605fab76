/*
 * Names another component by id and display name for a component's dependency and incompatibility
 * lists; Create stores both values as given without checks, so either may be null.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService
{
    [DataContract]
    public class ApplicationTemplateDetails_ComponentDependencyDTO
    {
        public ApplicationTemplateDetails_ComponentDependencyDTO()
        {
            Id = null;
            Name = null;
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Factory method
        /// </summary>
        public static ApplicationTemplateDetails_ComponentDependencyDTO Create(string id, string name)
        {
            return new ApplicationTemplateDetails_ComponentDependencyDTO
            {
                Id = id,
                Name = name 
            };
        }
    }
}
