/*
 * Builds an application's configuration for the software factory from a persisted application
 * record and the solution context. The constructor copies identity, paths, description and icon
 * straight from the record, and turns each module setting group into a ModuleSettings object at
 * once. Installed modules are read later. On the first read of Modules, the code asks the solution
 * context for the application with the current Id and wraps each of its modules, with their
 * installation flags, in private immutable types. That list is then cached on the instance.
 */
using System.Collections.Generic;
using System.Linq;
using Mimedor.Configuration;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.Metadata.Models;

namespace Mimedor.SoftwareFactory.Configuration
{
    /// <summary>
    /// Configures an Mimedor.Templating Software Factory.
    /// </summary>
    public class ApplicationConfig : IApplicationConfig
    {
        private readonly ISolutionContext _solutionContext;
        /// <summary>
        /// Cache behind Modules: null until the first read, then reused, so changing Id after that
        /// point does not reload the list.
        /// </summary>
        private ICollection<IMimedorInstalledModule> _mimedorInstalledModules;

        public ApplicationConfig(ApplicationPersistable application, ISolutionContext solutionContext)
        {
            _solutionContext = solutionContext;
            Id = application.Id;
            Name = application.Name;
            FilePath = application.AbsolutePath;
            DirectoryPath = application.DirectoryPath;
            OutputLocation = application.RelativeLocation;
            Description = application.Description;
            // A missing IconType becomes 0 through GetValueOrDefault and is then cast to IconType.
            Icon = new IconModel((IconType)application.IconType.GetValueOrDefault(), application.Icon);
            // The list is built eagerly and materialised with ToList, so later additions to or
            // removals from the record's group collection do not show through.
            ModuleSetting = application.ModuleSettingGroups.Select(x =>
            {
                return new ModuleSettings(x);
            }).ToList();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string OutputLocation { get; set; }
        public string Description { get; }
        public string FilePath { get; }
        public string DirectoryPath { get; }
        public IIconModel Icon { get; }
        /// <summary>
        /// Loads on first access using whatever Id holds at that moment; for example, setting Id
        /// before the first read loads that application's modules.
        /// </summary>
        public ICollection<IMimedorInstalledModule> Modules => _mimedorInstalledModules ??= LoadInstalledModules(Id, _solutionContext);
        public ICollection<string> Decorators { get; } = new List<string>();
        public IEnumerable<IGroupSettings> ModuleSetting { get; }

        /// <summary>
        /// Maps each module record one to one, copying module id, version and the five installation
        /// flags. The list keeps the order of the application's Modules.
        /// </summary>
        private static ICollection<IMimedorInstalledModule> LoadInstalledModules(string applicationId, ISolutionContext solutionContext)
        {
            var modules = solutionContext.GetApplication(applicationId).Modules
                .Select(x => new MimedorInstalledModule(x.ModuleId, x.Version,
                    new MimedorInstalledModuleInstallationSettings(x.EnableFactoryExtensions, x.InstallDesigners, x.InstallTemplateOutputs, x.InstallDesignerMetadata, x.InstallApplicationSettings)))
                .ToList<IMimedorInstalledModule>();
            return modules;
        }

        /// <summary>
        /// Immutable view of one installed module. InstalledMetadataOnly is true only when factory
        /// extensions, designers and template outputs are all off, whatever the designer-metadata
        /// and application-settings flags say.
        /// </summary>
        private class MimedorInstalledModule : IMimedorInstalledModule
        {
            public MimedorInstalledModule(
                string moduleId,
                string version,
                MimedorInstalledModuleInstallationSettings installationSettings)
            {
                ModuleId = moduleId;
                Version = version;
                InstallationSettings = installationSettings;
            }

            public string ModuleId { get; }

            /// <summary>
            /// Declared version.
            /// </summary>
            public string Version { get; }

            /// <summary>
            /// Indicates that this is expected to have only metadata.
            /// Typically this indicates that the package has no generators or designer packages (e.g. typeface packages).
            /// </summary>
            public bool InstalledMetadataOnly => !InstallationSettings.EnableFactoryExtensions && !InstallationSettings.InstallDesigners && !InstallationSettings.InstallTemplateOutputs;
            public IMimedorInstalledModuleInstallationSettings InstallationSettings { get; }
        }

        /// <summary>
        /// Immutable holder of the five per-module install flags. All five are bool, so the
        /// argument order in LoadInstalledModules must match this constructor; a swap would still
        /// compile.
        /// </summary>
        private class MimedorInstalledModuleInstallationSettings : IMimedorInstalledModuleInstallationSettings
        {
            public MimedorInstalledModuleInstallationSettings(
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

            public bool EnableFactoryExtensions { get; }
            public bool InstallDesigners { get; }
            public bool InstallTemplateOutputs { get; }
            public bool InstallDesignerMetadata { get; }
            public bool InstallApplicationSettings { get; }
        }
    }
}
