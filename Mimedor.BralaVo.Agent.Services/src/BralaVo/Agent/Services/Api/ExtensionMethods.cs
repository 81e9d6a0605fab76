/*
 * Copies the five install flags of a module dependency, argument by argument under matching names,
 * into a new ModuleInstallationSettings value, so callers get install settings straight from a
 * dependency.
 */
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;

namespace Mimedor.BralaVo.Agent.Services.Api
{
    public static class ExtensionMethods
    {        
        public static ModuleInstallationSettings GetModuleInstallationSettings(this ModuleDependency dependency)
        {
            return new ModuleInstallationSettings(
                enableFactoryExtensions: dependency.EnableFactoryExtensions,
                installDesigners: dependency.InstallDesigners,
                installTemplateOutputs: dependency.InstallTemplateOutputs,
                installDesignerMetadata: dependency.InstallDesignerMetadata,
                installApplicationSettings: dependency.InstallApplicationSettings);
        }
    }
}
