/*
 * Saves one module item's configuration as a set of overrides that only records where the chosen
 * values differ from the item's own. The handler finds the installed module for the application
 * and then the item within it. It loads the application's stored overrides for that module, or
 * starts an empty set when none exist. It compares the enabled flag and each submitted value with
 * the item, removes or sets the matching override, and saves the whole set at the end.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ModuleConfigurationService;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.ModuleConfigurationServiceHandlers
{
    public class ConfigureModuleItemSCH
    {
        private readonly IPackageOverridePersistenceManager _packageOverridePersistenceManager;
        private readonly IModulePersistenceManager _modulePersistenceManager;
        private readonly ISolutionContext _solutionContext;

        public ConfigureModuleItemSCH(
            IPackageOverridePersistenceManager packageOverridePersistenceManager,
            IModulePersistenceManager modulePersistenceManager,
            ISolutionContext solutionContext)
        {
            _packageOverridePersistenceManager = packageOverridePersistenceManager;
            _modulePersistenceManager = modulePersistenceManager;
            _solutionContext = solutionContext;
        }

        public async Task Handle(ModuleItemConfigurationDTO dto, CancellationToken cancellationToken = default)
        {
            var module = _modulePersistenceManager
                .GetInstalledModule(_solutionContext.GetApplication(dto.ApplicationId), dto.ModuleId);
            var item = module.GetIConfigurablePackageItem(dto.ItemType, dto.ItemId);
            // With nothing stored yet, a new set tagged with the module id is built here, so the
            // save at the end writes a first record instead of failing on null.
            var overrides = _packageOverridePersistenceManager.GetPackageOverrides(dto.ApplicationId, dto.ModuleId) ?? new Persistence.Model.Module.ModuleConfigurationOverrides { ModuleId = dto.ModuleId };
            var itemOverrides = overrides.GetItemOverrides(dto.ItemType, dto.ItemId);

            // An override exists only while it differs from the item. For example, an item that is
            // Enabled true and a request of true removes "IsEnabled", while a request of false
            // stores the string "False".
            if (item.Enabled == dto.IsEnabled)
            {
                itemOverrides.RemoveOverride("IsEnabled");
            }
            else
            {
                itemOverrides.SetOverride("IsEnabled", dto.IsEnabled.ToString());
            }
            var configValues = item.GetConfigurableValues();
            foreach (var userOverride in dto.Overrides)
            {
                // Single throws when a submitted key is not among the item's configurable values.
                // That aborts the handler before the save, so none of the request's changes are
                // kept.
                var configValue = configValues.Single(x => x.Key == userOverride.Key);
                if (configValue.DefaultValue == userOverride.Value)
                {
                    itemOverrides.RemoveOverride(userOverride.Key);
                }
                else
                {
                    itemOverrides.SetOverride(userOverride.Key, userOverride.Value);
                }
            }

            // Only one save happens, after every change, and it writes the full set, including
            // overrides of other items in the same module.
            _packageOverridePersistenceManager.SavePackageOverrides(dto.ApplicationId, overrides);
        }
    }
}
