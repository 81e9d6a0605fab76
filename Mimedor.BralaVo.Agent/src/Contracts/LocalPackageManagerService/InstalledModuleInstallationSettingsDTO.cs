/*
 * Holds five switches, all booleans, that select which parts of an installed module are installed.
 * Because the contract has only booleans, a member missing from incoming data is left at false.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class InstalledModuleInstallationSettingsDTO
    {
        [DataMember]
        public bool EnableFactoryExtensions { get; set; }
        [DataMember]
        public bool InstallDesigners { get; set; }
        [DataMember]
        public bool InstallTemplateOutputs{ get; set; }
        [DataMember]
        public bool InstallDesignerMetadata { get; set; }
        [DataMember]
        public bool InstallApplicationSettings { get; set; }
        /// <summary>
        /// Takes its arguments in a different order from the property declarations, with
        /// application settings second and template outputs last. Positional callers must follow
        /// the parameter list, not the class layout.
        /// </summary>
        public static InstalledModuleInstallationSettingsDTO Create(bool enableFactoryExtensions, bool installApplicationSettings, bool installDesignerMetadata, bool installDesigners, bool installTemplateOutputs)
        {
            return new InstalledModuleInstallationSettingsDTO
            {
                EnableFactoryExtensions = enableFactoryExtensions,
                InstallApplicationSettings = installApplicationSettings,
                InstallDesignerMetadata = installDesignerMetadata,
                InstallDesigners = installDesigners,
                InstallTemplateOutputs = installTemplateOutputs
            };
        }
    }
}
