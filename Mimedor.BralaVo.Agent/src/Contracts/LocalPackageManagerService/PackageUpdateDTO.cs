/*
 * Requests an update of one package: its id, target version string, repository, installation
 * settings, and a switch to skip the download when a cached copy exists. It repeats the install
 * request's four members and adds only SkipDownloadIfCached.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class PackageUpdateDTO
    {
        public PackageUpdateDTO()
        {
            PackageId = null;
            Version = null;
            Repository = null;
            InstallationSettings = null;
        }

        [DataMember]
        public string PackageId { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string Repository { get; set; }

        [DataMember]
        public InstalledModuleInstallationSettingsDTO InstallationSettings { get; set; }

        /// <summary>
        /// This defaults to false, so a request that leaves it out does not ask to skip the
        /// download.
        /// </summary>
        [DataMember]
        public bool SkipDownloadIfCached { get; set; }

        public static PackageUpdateDTO Create(string packageId, string version, string repository, InstalledModuleInstallationSettingsDTO installationSettings, bool skipDownloadIfCached)
        {
            return new PackageUpdateDTO
            {
                PackageId = packageId,
                Version = version,
                Repository = repository,
                InstallationSettings = installationSettings,
                SkipDownloadIfCached = skipDownloadIfCached
            };
        }
    }
}
