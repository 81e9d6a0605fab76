/*
 * Gives full details of one package as installed in one application: the application id, package
 * metadata, client compatibility, the installation settings used, overrides for its templates,
 * decorators and factory extensions, and its dependencies as package-id and version pairs. It
 * nests InstalledPackageOverrideDTO and InstalledPackageDetailsDependencyDTO, so one instance
 * carries the whole detail view.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    /// <summary>
    /// No DataMember sets Order or Name, so DataContractSerializer writes members alphabetically by
    /// property name, and renaming a property changes the wire contract.
    /// </summary>
    [DataContract]
    public class InstalledPackageDetailsDTO
    {
        /// <summary>
        /// IsCompatible is the only member not listed, and it starts false.
        /// </summary>
        public InstalledPackageDetailsDTO()
        {
            ApplicationId = null;
            Id = null;
            Version = null;
            Summary = null;
            Description = null;
            Authors = null;
            ProjectUrl = null;
            Tags = null;
            IconUrl = null;
            SupportedClientVersions = null;
            InstallationSettings = null;
            PackageOverrides = null;
            Dependencies = null;
        }

        [DataMember]
        public string ApplicationId { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Summary { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Authors { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string ProjectUrl { get; set; }

        [DataMember]
        public string Tags { get; set; }

        [DataMember]
        public string IconUrl { get; set; }

        [DataMember]
        public bool IsCompatible { get; set; }

        [DataMember]
        public string SupportedClientVersions { get; set; }

        [DataMember]
        public InstalledModuleInstallationSettingsDTO InstallationSettings { get; set; }

        [DataMember]
        public InstalledPackageOverrideDTO PackageOverrides { get; set; }

        [DataMember]
        public List<InstalledPackageDetailsDependencyDTO> Dependencies { get; set; }

        /// <summary>
        /// Positional callers must pass version before summary, because here the parameter order
        /// differs from the property order, where Summary comes first. Each argument is stored as
        /// given, and nested objects and the list are kept by reference.
        /// </summary>
        public static InstalledPackageDetailsDTO Create(string applicationId, string id, string version, string summary, string description, string authors, string projectUrl, string tags, string iconUrl, bool isCompatible, string supportedClientVersions, InstalledModuleInstallationSettingsDTO installationSettings, InstalledPackageOverrideDTO packageOverrides, List<InstalledPackageDetailsDependencyDTO> dependencies)
        {
            return new InstalledPackageDetailsDTO
            {
                ApplicationId = applicationId,
                Id = id,
                Version = version,
                Summary = summary,
                Description = description,
                Authors = authors,
                ProjectUrl = projectUrl,
                Tags = tags,
                IconUrl = iconUrl,
                IsCompatible = isCompatible,
                SupportedClientVersions = supportedClientVersions,
                InstallationSettings = installationSettings,
                PackageOverrides = packageOverrides,
                Dependencies = dependencies
            };
        }
    }
}
