/*
 * Records whether a module item is enabled for an application as an override of the installed
 * module's default. It loads the application's override set for the module or starts a new one,
 * compares the requested state with the item's default, then sets or removes the "IsEnabled"
 * override and saves the whole set.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ModuleConfigurationService;
using Mimedor.BralaVo.Agent.Persistence.Api;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.ModuleConfigurationServiceHandlers;

public class ToggleModuleItemEnabledSCH
{
    private readonly IPackageOverridePersistenceManager _packageOverridePersistenceManager;
    private readonly IModulePersistenceManager _modulePersistenceManager;
    private readonly ISolutionContext _solutionContext;

    public ToggleModuleItemEnabledSCH(
        IPackageOverridePersistenceManager packageOverridePersistenceManager,
        IModulePersistenceManager modulePersistenceManager,
        ISolutionContext solutionContext
    )
    {
        _packageOverridePersistenceManager = packageOverridePersistenceManager;
        _modulePersistenceManager = modulePersistenceManager;
        _solutionContext = solutionContext;
    }

    public async Task Handle(ModuleItemToggleEnabledDTO dto, CancellationToken cancellationToken = default)
    {
        // With no stored overrides for this application and module, a new set keyed only by the
        // module id is used, so the first toggle creates it.
        var modulePackageOverride = _packageOverridePersistenceManager.GetPackageOverrides(dto.ApplicationId, dto.ModuleId)
            ?? new()
            {
                ModuleId = dto.ModuleId
            };

        var applicationModule = _modulePersistenceManager.GetInstalledModule(
            _solutionContext.GetApplication(dto.ApplicationId), dto.ModuleId);
        var enabledByDefault = applicationModule.GetIConfigurablePackageItem(dto.ItemType, dto.ItemId).Enabled;

        var itemOverrides = modulePackageOverride.GetItemOverrides(dto.ItemType, dto.ItemId);
        // An override is kept only when it differs from the default: with default true, a request
        // of true removes any override, while false stores "False".
        if (enabledByDefault == dto.IsEnabled)
        {
            itemOverrides.RemoveOverride("IsEnabled");
        }
        else
        {
            itemOverrides.SetOverride("IsEnabled", dto.IsEnabled.ToString());
        }

        _packageOverridePersistenceManager.SavePackageOverrides(dto.ApplicationId, modulePackageOverride);
    }
}
