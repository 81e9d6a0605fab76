/*
 * Describes a sample in detail as a data contract. It reuses application-template contracts for
 * its defaults, component groups and additional setting groups. All fourteen properties are
 * DataMember fields, and the static Create fills each from an argument of the same name and order.
 * Type uses the persistence model's TemplateType enum directly.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;

namespace Mimedor.BralaVo.Agent.Contracts.LocalSamplesService
{
    [DataContract]
    public class SampleDetailsDTO
    {
        [DataMember]
        public TemplateType Type { get; set; }
        [DataMember]
        public string Identifier { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// Nullable, unlike the plain bool of the same name on SampleSpecificationDTO, so a null
        /// value stays distinct from false.
        /// </summary>
        [DataMember]
        public bool? AllowRenameApplication { get; set; }
        [DataMember]
        public bool? IncludeSourceCode { get; set; }
        [DataMember]
        public string FullDescription { get; set; }
        [DataMember]
        public string CoverImageUrl { get; set; }
        [DataMember]
        public List<string> AdditionalImages { get; set; }
        [DataMember]
        public IconDTO Icon { get; set; }
        /// <summary>
        /// Fully qualified because the LocalApplicationTemplateService namespace is not among this
        /// file's using directives.
        /// </summary>
        [DataMember]
        public Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService.ApplicationTemplateDefaultsDTO Defaults { get; set; }
        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService.ApplicationTemplateDetails_ComponentGroupDTO> ComponentGroups { get; set; }
        [DataMember]
        public List<Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService.ApplicationTemplateSettings_GroupDTO> AdditionalSettings { get; set; }
        /// <summary>
        /// Same ModuleDto list shape as the one used by CreateSampleResponse_ApplicationDTO.
        /// </summary>
        [DataMember]
        public List<ModuleDto> MinimumDependencyVersions { get; set; }

        /// <summary>
        /// Takes fourteen arguments in declaration order, two of them nullable bools. Passing null
        /// for either leaves that property null, and all lists are kept by reference.
        /// </summary>
        public static SampleDetailsDTO Create(TemplateType type, string identifier, string version, string name, bool? allowRenameApplication, bool? includeSourceCode, string fullDescription, string coverImageUrl, List<string> additionalImages, IconDTO icon, Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService.ApplicationTemplateDefaultsDTO defaults, List<Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService.ApplicationTemplateDetails_ComponentGroupDTO> componentGroups, List<Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService.ApplicationTemplateSettings_GroupDTO> additionalSettings, List<ModuleDto> minimumDependencyVersions)
        {
            return new SampleDetailsDTO
            {
                Type = type,
                Identifier = identifier,
                Version = version,
                Name = name,
                AllowRenameApplication = allowRenameApplication,
                IncludeSourceCode = includeSourceCode,
                FullDescription = fullDescription,
                CoverImageUrl = coverImageUrl,
                AdditionalImages = additionalImages,
                Icon = icon,
                Defaults = defaults,
                ComponentGroups = componentGroups,
                AdditionalSettings = additionalSettings,
                MinimumDependencyVersions = minimumDependencyVersions
            };
        }
    }
}
