/*
 * Describes one application template in full for a client: its type, identity and version, display
 * text and icon, two optional switches, its defaults, the component groups a user picks from,
 * extra setting groups and minimum dependency versions. It nests the defaults and component-group
 * DTOs from this namespace, so a single serialized instance carries the whole tree.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService
{
    /// <summary>
    /// No DataMember sets Order or Name, so DataContractSerializer writes the members
    /// alphabetically under their property names, and renaming a property changes the wire
    /// contract.
    /// </summary>
    [DataContract]
    public class ApplicationTemplateDetailsDTO
    {
        /// <summary>
        /// Type and the two nullable flags are not listed; they keep their defaults, which are the
        /// enum's zero value and null.
        /// </summary>
        public ApplicationTemplateDetailsDTO()
        {
            Identifier = null;
            Version = null;
            Name = null;
            FullDescription = null;
            Icon = null;
            Defaults = null;
            ComponentGroups = null;
            AdditionalSettings = null;
            MinimumDependencyVersions = null;
        }

        [DataMember]
        public TemplateType Type { get; set; }

        [DataMember]
        public string Identifier { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string FullDescription { get; set; }

        [DataMember]
        public CommonPackages.IconDTO Icon { get; set; }

        /// <summary>
        /// Nullable, so a receiver can tell an unset value (null) from an explicit false; the same
        /// holds for IncludeSourceCode.
        /// </summary>
        [DataMember]
        public bool? AllowRenameApplication { get; set; }

        [DataMember]
        public bool? IncludeSourceCode { get; set; }

        [DataMember]
        public ApplicationTemplateDefaultsDTO Defaults { get; set; }

        [DataMember]
        public List<ApplicationTemplateDetails_ComponentGroupDTO> ComponentGroups { get; set; }

        [DataMember]
        public List<ApplicationTemplateSettings_GroupDTO> AdditionalSettings { get; set; }

        [DataMember]
        public List<ModuleDto> MinimumDependencyVersions { get; set; }

        /// <summary>
        /// Stores each argument as given; the defaults object and the three lists are assigned by
        /// reference, so later changes the caller makes to them show up in this DTO.
        /// </summary>
        public static ApplicationTemplateDetailsDTO Create(TemplateType type, string identifier, string version, string name, string fullDescription, CommonPackages.IconDTO icon, bool? allowRenameApplication, bool? includeSourceCode, ApplicationTemplateDefaultsDTO defaults, List<ApplicationTemplateDetails_ComponentGroupDTO> componentGroups, List<ApplicationTemplateSettings_GroupDTO> additionalSettings, List<ModuleDto> minimumDependencyVersions)
        {
            return new ApplicationTemplateDetailsDTO
            {
                Type = type,
                Identifier = identifier,
                Version = version,
                Name = name,
                FullDescription = fullDescription,
                Icon = icon,
                AllowRenameApplication = allowRenameApplication,
                IncludeSourceCode = includeSourceCode,
                Defaults = defaults,
                ComponentGroups = componentGroups,
                AdditionalSettings = additionalSettings,
                MinimumDependencyVersions = minimumDependencyVersions
            };
        }
    }
}
