/*
 * Holds five install switches, set by the constructor and changeable through the fluent With
 * methods, and combines two settings switch by switch with Or and And. The With methods change
 * this same instance and return it, so a chain such as
 * WithInstallDesigners(true).WithInstallTemplateOutputs(false) edits one object that every other
 * holder of it also sees. Or and And leave both operands unchanged and build a new instance.
 */
#nullable enable

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    /// <summary>
    /// Specifies what is to be installed by the <see cref="ModuleInstaller"/>.
    /// </summary>
    public sealed class ModuleInstallationSettings
    {
        public ModuleInstallationSettings(
            bool enableFactoryExtensions,
            bool installDesigners,
            bool installTemplateOutputs,
            bool installDesignerMetadata,
            bool installApplicationSettings)
        {
            EnableFactoryExtensions = enableFactoryExtensions;
            InstallDesigners = installDesigners;
            InstallTemplateOutputs = installTemplateOutputs;
            InstallDesignerMetadata = installDesignerMetadata;
            InstallApplicationSettings = installApplicationSettings;
        }

        /// <summary>
        /// Private setters mean only the constructor and the With methods can change these values.
        /// </summary>
        public bool EnableFactoryExtensions { get; private set; }
        public bool InstallDesigners { get; private set; }
        public bool InstallTemplateOutputs { get; private set; }
        public bool InstallDesignerMetadata { get; private set; }
        public bool InstallApplicationSettings { get; private set; }

        public ModuleInstallationSettings WithEnableFactoryExtensions(bool enableFactoryExtensions)
        {
            EnableFactoryExtensions = enableFactoryExtensions;
            return this;
        }

        public ModuleInstallationSettings WithInstallDesigners(bool installDesigners)
        {
            InstallDesigners = installDesigners;
            return this;
        }

        public ModuleInstallationSettings WithInstallTemplateOutputs(bool installTemplateOutputs)
        {
            InstallTemplateOutputs = installTemplateOutputs;
            return this;
        }

        public ModuleInstallationSettings WithInstallDesignerMetadata(bool installDesignerMetadata)
        {
            InstallDesignerMetadata = installDesignerMetadata;
            return this;
        }

        public ModuleInstallationSettings WithInstallApplicationSettings(bool installApplicationSettings)
        {
            InstallApplicationSettings = installApplicationSettings;
            return this;
        }

        /// <summary>
        /// Each result switch is true when either side has it on; for example InstallDesigners true
        /// here and false in other gives true, while two false values stay false. other must not be
        /// null.
        /// </summary>
        public ModuleInstallationSettings Or(ModuleInstallationSettings other)
        {
            return new ModuleInstallationSettings(
                enableFactoryExtensions: EnableFactoryExtensions || other.EnableFactoryExtensions,
                installDesigners: InstallDesigners || other.InstallDesigners,
                installTemplateOutputs: InstallTemplateOutputs || other.InstallTemplateOutputs,
                installDesignerMetadata: InstallDesignerMetadata || other.InstallDesignerMetadata,
                installApplicationSettings: InstallApplicationSettings || other.InstallApplicationSettings
            );
        }

        /// <summary>
        /// Each result switch is true only when both sides have it on, so And with a settings
        /// object whose switches are all false turns everything off. other must not be null.
        /// </summary>
        public ModuleInstallationSettings And(ModuleInstallationSettings other)
        {
            return new ModuleInstallationSettings(
                enableFactoryExtensions: EnableFactoryExtensions && other.EnableFactoryExtensions,
                installDesigners: InstallDesigners && other.InstallDesigners,
                installTemplateOutputs: InstallTemplateOutputs && other.InstallTemplateOutputs,
                installDesignerMetadata: InstallDesignerMetadata && other.InstallDesignerMetadata,
                installApplicationSettings: InstallApplicationSettings && other.InstallApplicationSettings
            );
        }
    }
}
