/*
 * Requests the installation of one package: its id, a version string, the repository to take it
 * from, and the installation settings; all four start null. The settings are of type
 * InstalledModuleInstallationSettingsDTO, not the ModuleInstallationSettingsDTO used by
 * UpdatePackagesPackageDto, so the two cannot be swapped for each other.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class PackageInstallDTO
    {
        public PackageInstallDTO()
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

        public static PackageInstallDTO Create(string packageId, string version, string repository, InstalledModuleInstallationSettingsDTO installationSettings)
        {
            return new PackageInstallDTO
            {
                PackageId = packageId,
                Version = version,
                Repository = repository,
                InstallationSettings = installationSettings
            };
        }
    }
}
