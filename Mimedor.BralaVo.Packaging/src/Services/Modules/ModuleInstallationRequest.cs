/*
 * Describes one module install request: id, version, settings and a tag for where the request came
 * from. Two factories build it, one from a stored installed module and one from a required module
 * entry.
 */
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Packaging.Services.Modules;

internal readonly record struct ModuleInstallationRequest(
    string Id,
    string Version,
    ModuleInstallationSettings Settings,
    IModuleInstallationRequestSource Source)
{
    /// <summary>
    /// Copies the five stored installation flags into a new settings object and tags the request
    /// with a parameterless AlreadyInstalledRequestSource.
    /// </summary>
    public static ModuleInstallationRequest CreateForAlreadyInstalled(ModuleConfigurationPersistable module)
    {
        return new ModuleInstallationRequest(module.Id,
            module.Version, new ModuleInstallationSettings(
                module.InstallationSettings.EnableFactoryExtensions,
                module.InstallationSettings.InstallDesigners,
                module.InstallationSettings.InstallTemplateOutputs,
                module.InstallationSettings.InstallDesignerMetadata,
                module.InstallationSettings.InstallApplicationSettings), new AlreadyInstalledRequestSource());
    }

    /// <summary>
    /// Passes the module's settings through unchanged and tags the request with BaseRequestSource.
    /// </summary>
    public static ModuleInstallationRequest CreateForRequired(ModuleInstallationModule module)
    {
        return new ModuleInstallationRequest(module.Id,
            module.Version,
            module.Settings,
            new BaseRequestSource());
    }
}
