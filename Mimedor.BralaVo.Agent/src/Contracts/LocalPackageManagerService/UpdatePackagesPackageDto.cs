/*
 * Names one package to update within a per-application request, by id and target version, along
 * with the switches to apply. Unlike the install and update requests, it uses
 * ModuleInstallationSettingsDTO instead of InstalledModuleInstallationSettingsDTO, and all three
 * members start null.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class UpdatePackagesPackageDto
    {
        public UpdatePackagesPackageDto()
        {
            Id = null;
            Version = null;
            InstallationSettings = null;
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public ModuleInstallationSettingsDTO InstallationSettings { get; set; }

        public static UpdatePackagesPackageDto Create(string id, string version, ModuleInstallationSettingsDTO installationSettings)
        {
            return new UpdatePackagesPackageDto
            {
                Id = id,
                Version = version,
                InstallationSettings = installationSettings
            };
        }
    }
}
