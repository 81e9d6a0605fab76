/*
 * Reads plugin configuration for one application's templates, decorators and factory extensions.
 * The constructor loads the application's installed modules through ModulePersistenceManager and
 * any override files from the Mimedor.Modules.Config folder. It keeps only modules with factory
 * extensions enabled and pairs each with its override, if any, as a MimedorModuleMetadata. Every
 * later lookup searches that list in order and returns the first entry whose Id matches. When none
 * matches, the lookup returns an enabled default with no custom metadata.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mimedor.Configuration;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.SoftwareFactory.Configuration
{
    public class ApplicationModuleConfigManager : IPluginConfigurationReader
    {
        /// <summary>
        /// Built once in the constructor and shared by every lookup; its order follows the
        /// installed modules.
        /// </summary>
        private readonly List<MimedorModuleMetadata> _packageMetadatas;
        public ApplicationModuleConfigManager(ISolutionContext solutionContext, string metadataLocation, string applicationId)
        {
            MetadataLocation = metadataLocation;
            ApplicationId = applicationId;
            var application = solutionContext.GetApplication(applicationId);
            var consolidatedPackages = new ModulePersistenceManager(solutionContext).GetInstalledModules(
                application,
                false);

            // Reads every *.module.config file directly in the Mimedor.Modules.Config folder beside
            // the application, not subfolders.
            var packageConfigOverrides = XmlSerializationHelper.LoadFromDirectory<ModuleConfigurationOverrides>(Path.Combine(application.DirectoryPath, "Mimedor.Modules.Config"), "*.module.config", SearchOption.TopDirectoryOnly);

            _packageMetadatas = new List<MimedorModuleMetadata>();
            // Overrides match a module by id, ignoring case. When several files share an id the
            // first one loaded wins, and a module with no override file gets null.
            _packageMetadatas.AddRange(consolidatedPackages.Where(x => x.InstallationSettings.EnableFactoryExtensions).Select(module => new MimedorModuleMetadata(module, packageConfigOverrides.FirstOrDefault(po => po.ModuleId.Equals(module.Id, System.StringComparison.InvariantCultureIgnoreCase)))).ToList());
        }

        /// <summary>
        /// GetPackageInfo and GetPackageConfig return the same list, seen through two interfaces.
        /// </summary>
        internal IEnumerable<IModulePluginInfo> GetPackageInfo()
        {
            return _packageMetadatas;
        }
        internal IEnumerable<IMimedorModuleConfig> GetPackageConfig()
        {
            return _packageMetadatas;
        }

        public ITemplateConfig GetTemplateConfig(string templateId)
        {
            // The Id comparison is ordinal and case-sensitive, unlike the override match, so a
            // template id that differs only in case from the configured one falls back to the
            // default.
            return _packageMetadatas.SelectMany(x => x.Templates).FirstOrDefault(templateConfig => templateConfig.Id == templateId) ?? DefaultTemplateConfig(templateId);
        }

        internal ITemplateConfig DefaultTemplateConfig(string templateId)
        {
            return new TemplateConfig(templateId, true, null, null, null, null, new List<IConfigValue>());
        }

        internal IDecoratorConfig DefaultDecoratorConfig(string decoratorId)
        {
            return new DecoratorConfig(decoratorId, true, new List<IConfigValue>());
        }

        public IDecoratorConfig GetDecoratorConfig(string decoratorId)
        {
            return _packageMetadatas.SelectMany(x => x.Decorators).FirstOrDefault(decoratorConfig => decoratorConfig.Id == decoratorId) ?? DefaultDecoratorConfig(decoratorId);
        }

        public string ApplicationId { get; }
        public string MetadataLocation { get; }

        public IFactoryExtensionConfig GetFactoryExtensionConfig(string factoryExtensionId)
        {
            return _packageMetadatas.SelectMany(x => x.FactoryExtensions).FirstOrDefault(factoryExtensionConfig => factoryExtensionConfig.Id == factoryExtensionId) ?? DefaultFactoryExtensionConfig(factoryExtensionId);
        }

        internal IFactoryExtensionConfig DefaultFactoryExtensionConfig(string factoryExtensionId)
        {
            // The default factory extension has order 0, not null, so its GetSettings reports
            // Order as "0".
            return new FactoryExtensionConfig(factoryExtensionId, true, 0, new List<IConfigValue>());
        }

        /// <summary>
        /// Dispatches on the type to the matching getter; any other PluginConfigType value throws
        /// NotSupportedException naming that type.
        /// </summary>
        public IGenericPluginConfiguration GetConfig(string id, PluginConfigType type)
        {
            switch (type)
            {
                case PluginConfigType.Template:
                    return GetTemplateConfig(id);
                case PluginConfigType.Decorator:
                    return GetDecoratorConfig(id);
                case PluginConfigType.FactoryExtension:
                    return GetFactoryExtensionConfig(id);
                default:
                    throw new System.NotSupportedException($"GetConfig for type : {type}");
            }
        }
    }
}
