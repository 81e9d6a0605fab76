/*
 * Describes one selectable component inside a template's component group: identity, display text
 * and icon, three flags for its selection state, the modules it brings, other components it
 * depends on or conflicts with, and three plain-string fields for license, documentation and tags.
 * Dependencies and Incompatibilities share one id-and-name DTO type, so both lists have the same
 * shape and only the property tells them apart.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService
{
    [DataContract]
    public class ApplicationTemplateDetails_ComponentDTO
    {
        /// <summary>
        /// Only seven reference members are cleared here; MinimumLicenseRequired, DocumentationUrl
        /// and Tags still start as null by default, and the three flags start false.
        /// </summary>
        public ApplicationTemplateDetails_ComponentDTO()
        {
            Id = null;
            Name = null;
            Description = null;
            Icon = null;
            Modules = null;
            Dependencies = null;
            Incompatibilities = null;
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public CommonPackages.IconDTO Icon { get; set; }

        [DataMember]
        public bool Included { get; set; }

        [DataMember]
        public bool Required { get; set; }

        [DataMember]
        public bool IsNew { get; set; }

        [DataMember]
        public List<ApplicationTemplateDetails_ModuleDTO> Modules { get; set; }

        [DataMember]
        public List<ApplicationTemplateDetails_ComponentDependencyDTO> Dependencies { get; set; }

        [DataMember]
        public List<ApplicationTemplateDetails_ComponentDependencyDTO> Incompatibilities { get; set; }

        /// <summary>
        /// Kept as a plain string, so any comparison against a license level has to happen outside
        /// this DTO.
        /// </summary>
        [DataMember]
        public string MinimumLicenseRequired { get; set; }

        [DataMember]
        public string DocumentationUrl { get; set; }

        /// <summary>
        /// Tags is a single string, not a list, so any separator inside it is a matter between the
        /// code that writes it and the code that reads it.
        /// </summary>
        [DataMember]
        public string Tags { get; set; }

        /// <summary>
        /// Factory method
        /// </summary>
        public static ApplicationTemplateDetails_ComponentDTO Create(
                string id
                , string name
                , string description
                , CommonPackages.IconDTO icon
                , bool included
                , bool required
                , bool isNew
                , List<ApplicationTemplateDetails_ModuleDTO> modules
                , List<ApplicationTemplateDetails_ComponentDependencyDTO> dependencies
                , List<ApplicationTemplateDetails_ComponentDependencyDTO> incompatibilities
                , string minimumLicenseRequired
                , string documentationUrl
                , string tags)
        {
            // The thirteen arguments map onto the thirteen properties in their declaration order;
            // the three lists are kept by reference, not copied.
            return new ApplicationTemplateDetails_ComponentDTO
            {
                Id = id
                , Name = name
                , Description = description
                , Icon = icon
                , Included = included
                , Required = required
                , IsNew = isNew
                , Modules = modules
                , Dependencies = dependencies 
                , Incompatibilities = incompatibilities
                , MinimumLicenseRequired = minimumLicenseRequired
                , DocumentationUrl = documentationUrl
                , Tags = tags
            };
        }
    }
}
