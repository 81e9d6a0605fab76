/*
 * Holds five switches that control which parts of a module get installed: factory extensions,
 * designers, template outputs, designer metadata and application settings.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class ModuleInstallationSettingsDTO
    {
        /// <summary>
        /// The constructor sets nothing, so every switch starts false.
        /// </summary>
        public ModuleInstallationSettingsDTO()
        {
        }

        [DataMember]
        public bool EnableFactoryExtensions { get; set; }

        [DataMember]
        public bool InstallDesigners { get; set; }

        [DataMember]
        public bool InstallTemplateOutputs { get; set; }

        [DataMember]
        public bool InstallDesignerMetadata { get; set; }

        [DataMember]
        public bool InstallApplicationSettings { get; set; }

        /// <summary>
        /// The parameter order differs from the property order: after enableFactoryExtensions come
        /// installApplicationSettings, installDesignerMetadata, installDesigners and
        /// installTemplateOutputs, so positional calls must follow the signature.
        /// </summary>
        public static ModuleInstallationSettingsDTO Create(bool enableFactoryExtensions, bool installApplicationSettings, bool installDesignerMetadata, bool installDesigners, bool installTemplateOutputs)
        {
            return new ModuleInstallationSettingsDTO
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
