/*
 * Data contract with every input for creating an application from a template. It covers
 * application and solution names and paths, description and icon, and the template identifier,
 * version and asset repository address. It also holds the output location, the modules with their
 * settings, extra key/value settings, minimum dependency versions and two flags. Create fills all
 * fifteen members in one call, while the parameterless constructor leaves the strings and lists
 * null and both flags false.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService
{
    [DataContract]
    public class CreateApplicationWithTemplateDTO
    {
        public CreateApplicationWithTemplateDTO()
        {
            this.ApplicationName = null;
            this.ApplicationFilePath = null;
            this.SolutionName = null;
            this.SolutionFilePath = null;
            this.Description = null;
            this.Icon = null;
            this.ApplicationTemplateIdentifier = null;
            this.ApplicationTemplateVersion = null;
            this.RelativeOutputLocation = null;
            this.ApplicationTemplateAssetRepositoryAddress = null;
            this.Modules = null;
            this.AdditionalSettings = null;
            this.MinimumDependencyVersions = null;
        }

        /// <summary>
        /// Assigns all fifteen arguments with no validation. The three lists and the icon are
        /// stored by reference, so changing them after the call changes this instance.
        /// </summary>
        public static CreateApplicationWithTemplateDTO Create(string applicationName, string applicationFilePath, string solutionName, string solutionFilePath, string description, IconDTO icon, string applicationTemplateIdentifier, string applicationTemplateVersion, string relativeOutputLocation, string applicationTemplateAssetRepositoryAddress, List<ModuleInstallationDTO> modules, bool setGitIgnoreEntries, List<CreateApplicationWithTemplate_SettingDTO> additionalSettings, List<ModuleDto> minimumDependencyVersions, bool requiresServerConnection)
        {
            return new CreateApplicationWithTemplateDTO
            {
                ApplicationName = applicationName,
                ApplicationFilePath = applicationFilePath,
                SolutionName = solutionName,
                SolutionFilePath = solutionFilePath,
                Description = description,
                Icon = icon,
                ApplicationTemplateIdentifier = applicationTemplateIdentifier,
                ApplicationTemplateVersion = applicationTemplateVersion,
                RelativeOutputLocation = relativeOutputLocation,
                ApplicationTemplateAssetRepositoryAddress = applicationTemplateAssetRepositoryAddress,
                Modules = modules,
                SetGitIgnoreEntries = setGitIgnoreEntries,
                AdditionalSettings = additionalSettings,
                MinimumDependencyVersions = minimumDependencyVersions,
                RequiresServerConnection = requiresServerConnection
            };
        }

        [DataMember]
        public string ApplicationName { get; set; }

        [DataMember]
        public string ApplicationFilePath { get; set; }

        [DataMember]
        public string SolutionName { get; set; }

        [DataMember]
        public string SolutionFilePath { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public IconDTO Icon { get; set; }

        [DataMember]
        public string ApplicationTemplateIdentifier { get; set; }

        /// <summary>
        /// Stored as text with no format check.
        /// </summary>
        [DataMember]
        public string ApplicationTemplateVersion { get; set; }

        [DataMember]
        public string RelativeOutputLocation { get; set; }

        [DataMember]
        public string ApplicationTemplateAssetRepositoryAddress { get; set; }

        /// <summary>
        /// Each entry is a ModuleInstallationDTO of id, version and installation settings, and an
        /// empty list stays distinct from a null one.
        /// </summary>
        [DataMember]
        public List<ModuleInstallationDTO> Modules { get; set; }

        [DataMember]
        public bool SetGitIgnoreEntries { get; set; }

        /// <summary>
        /// Key/value pairs as CreateApplicationWithTemplate_SettingDTO entries. Nothing here
        /// rejects duplicate keys, so two entries with the same Key are both kept.
        /// </summary>
        [DataMember]
        public List<CreateApplicationWithTemplate_SettingDTO> AdditionalSettings { get; set; }

        [DataMember]
        public List<ModuleDto> MinimumDependencyVersions { get; set; }

        /// <summary>
        /// Defaults to false, like SetGitIgnoreEntries, so both flags must be set explicitly to be
        /// true.
        /// </summary>
        [DataMember]
        public bool RequiresServerConnection { get; set; }

    }
}
