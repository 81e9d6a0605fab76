/*
 * Describes one module installed in an application as a serializable data contract. It pairs
 * package metadata with the module's installation settings. Every property carries DataMember, so
 * all eleven are part of the serialized shape. The static Create factory fills each one from a
 * same-named argument in a single step, and the nested settings object is held by reference.
 */
using System;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class ApplicationInstalledModuleDTO
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string ApplicationId { get; set; }
        [DataMember]
        public string Summary { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string Authors { get; set; }
        [DataMember]
        public string IconUrl { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public bool IsCompatible { get; set; }
        [DataMember]
        public string SupportedClientVersions { get; set; }
        [DataMember]
        public bool LocalPackageNotFound { get; set; }
        [DataMember]
        public InstalledModuleInstallationSettingsDTO InstallationSettings { get; set; }
        /// <summary>
        /// Copies all eleven arguments straight into the properties without validation, so null
        /// strings or a null settings object pass through unchanged. The two bools sit between
        /// strings in the argument list, so callers passing them positionally must keep this order.
        /// </summary>
        public static ApplicationInstalledModuleDTO Create(string id, string applicationId, string summary, string description, string authors, string iconUrl, string version,
            bool isCompatible, string supportedClientVersions, bool localPackageNotFound, InstalledModuleInstallationSettingsDTO installationSettings)
        {
            return new ApplicationInstalledModuleDTO
            {
                Id = id,
                ApplicationId = applicationId,
                Summary = summary,
                Description = description,
                Authors = authors,
                IconUrl = iconUrl,
                Version = version,
                IsCompatible = isCompatible,
                SupportedClientVersions = supportedClientVersions,
                LocalPackageNotFound = localPackageNotFound,
                InstallationSettings = installationSettings
            };
        }
    }
}
