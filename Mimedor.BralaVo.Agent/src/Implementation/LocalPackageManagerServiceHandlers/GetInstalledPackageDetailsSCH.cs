/*
 * Reports, for each requested application, how one package is installed there and which of its
 * settings have been overridden. Handle looks up the installed module in each application, maps it
 * to a DTO, and stamps it with the application id and a client compatibility flag. When the
 * package's local files were found, Handle calls GetPackageOverrides. That method walks the
 * module's templates, decorators and factory extensions, pairs each configurable value's default
 * with any persisted override, and resolves each item's enabled state through GetIsEnabled.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;
using System.Linq;

#nullable enable
namespace Mimedor.BralaVo.Agent.Implementation.LocalPackageManagerServiceHandlers
{
    public class GetInstalledPackageDetailsSCH
    {
        private readonly IModulePersistenceManager _modulePersistenceManager;
        private readonly IPackageOverridePersistenceManager _packageOverridePersistenceManager;
        private readonly ISolutionContext _solutionContext;

        public GetInstalledPackageDetailsSCH(IModulePersistenceManager modulePersistenceManager, IPackageOverridePersistenceManager packageOverridePersistenceManager, ISolutionContext solutionContext)
        {
            _modulePersistenceManager = modulePersistenceManager;
            _packageOverridePersistenceManager = packageOverridePersistenceManager;
            _solutionContext = solutionContext;
        }

        /// <summary>
        /// Results keep the order of applicationIds. Applications where the package isn't installed
        /// are skipped without an entry, so an empty input, or a package installed nowhere, yields
        /// an empty list.
        /// </summary>
        public async Task<List<InstalledPackageDetailsDTO>> Handle(List<string> applicationIds, string packageId,
            CancellationToken cancellationToken = default)
        {
            var results = new List<InstalledPackageDetailsDTO>();
            foreach (var applicationId in applicationIds)
            {
                var module = _modulePersistenceManager.GetInstalledModule(_solutionContext.GetApplication(applicationId), packageId);
                if (module is null)
                {
                    continue;
                }

                var details = module.MapToDTO<InstalledPackageDetailsDTO>();
                details.ApplicationId = applicationId;
                details.IsCompatible = Mimedor.BralaVo.Common.ClientVersion.IsCompatible(module.SupportedClientVersions);
                // Overrides are only built when the package's local files were found; otherwise
                // PackageOverrides is not set here and keeps whatever the mapping gave it.
                if (!module.LocalPackageNotFound)
                {
                    details.PackageOverrides = GetPackageOverrides(applicationId, packageId, module);
                }
                results.Add(details);
            }
            return results;
        }

        /// <summary>
        /// Builds one entry per template, decorator and factory extension, in the module's own
        /// order. Each entry holds the item id, its resolved enabled state and its configurable
        /// values.
        /// </summary>
        private InstalledPackageOverrideDTO GetPackageOverrides(
        string applicationId,
            string packageId,
            ModuleConfigurationPersistable module)
        {
            // Get persisted package overrides
            var overrides = _packageOverridePersistenceManager.GetPackageOverrides(applicationId, packageId);

            // All three lists start empty, so a module with no items of a kind still reports an
            // empty list for that kind.
            var packageOverrides = new InstalledPackageOverrideDTO
            {
                Templates = [],
                Decorators = [],
                FactoryExtensions = [],
            };

            foreach (var template in module.Templates)
            {
                // When nothing is persisted for the package, overrides is null. The
                // null-conditional chain then makes every override value null, so each value
                // reports only its default.
                var templateOverride = overrides?.GetItemOverrides(ModuleItemType.Template, template.Id);
                var templateValues = template.GetConfigurableValues()
                    .Select(x => InstalledOverrideValueDTO.Create(
                        x.Key,
                        x.DefaultValue,
                        templateOverride?.GetOverride(x.Key),
                        x.Type,
                        x.Description))
                    .ToList();

                // The enabled state is read from the override stored under the key "IsEnabled",
                // not from the configurable values listed above.
                var isEnabled = GetIsEnabled(template.Id, template.Enabled, templateOverride?.GetOverride("IsEnabled"));
                packageOverrides.Templates.Add(InstalledModuleItemOverridesDTO.Create(
                    template.Id,
                    isEnabled,
                    templateValues));
            }

            // Decorators are handled like templates, with their overrides looked up under the
            // decorator item type.
            foreach (var decorator in module.Decorators)
            {
                var decoratorOverride = overrides?.GetItemOverrides(ModuleItemType.Decorator, decorator.Id);
                var decoratorValues = decorator.GetConfigurableValues()
                    .Select(x => InstalledOverrideValueDTO.Create(
                        x.Key,
                        x.DefaultValue,
                        decoratorOverride?.GetOverride(x.Key),
                        x.Type,
                        x.Description))
                    .ToList();
                {
                    var isEnabled = GetIsEnabled(decorator.Id, decorator.Enabled, decoratorOverride?.GetOverride("IsEnabled"));
                    packageOverrides.Decorators.Add(InstalledModuleItemOverridesDTO.Create(
                        decorator.Id,
                        isEnabled,
                        decoratorValues));
                }
            }

            // Factory extensions use the same pairing, looked up under the factory extension item
            // type.
            foreach (var factoryExtension in module.FactoryExtensions)
            {
                var factoryExtOverride = overrides?.GetItemOverrides(ModuleItemType.FactoryExtension, factoryExtension.Id);
                var factoryExtValues = factoryExtension.GetConfigurableValues()
                    .Select(x => InstalledOverrideValueDTO.Create(
                        x.Key,
                        x.DefaultValue,
                        factoryExtOverride?.GetOverride(x.Key),
                        x.Type,
                        x.Description))
                    .ToList();

                var isEnabled = GetIsEnabled(factoryExtension.Id, factoryExtension.Enabled, factoryExtOverride?.GetOverride("IsEnabled"));
                packageOverrides.FactoryExtensions.Add(InstalledModuleItemOverridesDTO.Create(
                    factoryExtension.Id,
                    isEnabled,
                    factoryExtValues));
            }

            return packageOverrides;
        }

        /// <summary>
        /// A null, empty or whitespace override counts as no override, so the item's configured
        /// Enabled value stands; otherwise the text must parse as a boolean. Example: configured
        /// true with override "False" gives false, and configured true with override " " gives
        /// true. bool.Parse accepts "true" and "false" in any letter case and throws
        /// FormatException for any other text.
        /// </summary>
        private static bool GetIsEnabled(string id, bool configuredDefault, string? overrideValue)
        {
            if (string.IsNullOrWhiteSpace(overrideValue))
            {
                return configuredDefault;
            }
            return bool.Parse(overrideValue);
        }
    }
}
