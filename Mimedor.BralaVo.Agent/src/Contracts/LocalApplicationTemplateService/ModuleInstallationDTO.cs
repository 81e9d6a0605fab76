/*
 * Data contract naming one module by id and version together with its
 * InstalledModuleInstallationSettingsDTO. It is the element type of
 * CreateApplicationWithTemplateDTO.Modules, and Create assigns all three members as given.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;

namespace Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService
{
    [DataContract]
    public class ModuleInstallationDTO
    {
        public ModuleInstallationDTO()
        {
            this.Id = null;
            this.Version = null;
            this.InstallationSettings = null;
        }

        public static ModuleInstallationDTO Create(string id, string version, InstalledModuleInstallationSettingsDTO installationSettings)
        {
            return new ModuleInstallationDTO
            {
                Id = id,
                Version = version,
                InstallationSettings = installationSettings
            };
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Version { get; set; }

        /// <summary>
        /// Shared by reference with the object passed to Create, and null when the instance is
        /// built through the constructor.
        /// </summary>
        [DataMember]
        public InstalledModuleInstallationSettingsDTO InstallationSettings { get; set; }
        
    }
}
