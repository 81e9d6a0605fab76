/*
 * Data contract describing one module entry: its id and version, its
 * InstalledModuleInstallationSettingsDTO, three flags and a minimum license string. Create sets
 * all seven members in one call. The parameterless constructor leaves the strings and settings
 * null and the flags false.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService
{

    [DataContract]
    public class ApplicationTemplateDetails_ModuleDTO
    {
        public ApplicationTemplateDetails_ModuleDTO()
        {
            this.Id = null;
            this.Version = null;
            this.InstallationSettings = null;
        }

        /// <summary>
        /// Assigns arguments without checks, so any flag combination, such as IsRequired true with
        /// IsIncludedByDefault false, is stored as given. The settings object is shared with the
        /// caller, not copied.
        /// </summary>
        public static ApplicationTemplateDetails_ModuleDTO Create(string id, string version, InstalledModuleInstallationSettingsDTO installationSettings, bool isIncludedByDefault, bool isRequired, bool isNew, string minimumLicenseRequired)
        {
            return new ApplicationTemplateDetails_ModuleDTO
            {
                Id = id,
                Version = version,
                InstallationSettings = installationSettings,
                IsIncludedByDefault = isIncludedByDefault,
                IsRequired = isRequired,
                IsNew = isNew,
                MinimumLicenseRequired = minimumLicenseRequired
            };
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public InstalledModuleInstallationSettingsDTO InstallationSettings { get; set; }

        [DataMember]
        public bool IsIncludedByDefault { get; set; }

        [DataMember]
        public bool IsRequired { get; set; }

        [DataMember]
        public bool IsNew { get; set; }

        [DataMember]
        public string MinimumLicenseRequired { get; set; }

    }
}
