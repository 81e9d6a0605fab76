using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;

namespace Mimedor.BralaVo.Agent.Services.Api;

/// <summary>
/// Manages installed modules.
/// </summary>
public interface IModulePersistenceManager
{
    /// <summary>
    /// Discovers modules in installation based off of the specified search string.
    /// </summary>
    /// <param name="applicationId"></param>
    /// <param name="searchString">Search string.</param>
    List<ModuleConfigurationPersistable> SearchModules(string applicationId, string searchString);

    /// <summary>
    /// Returns the <see cref="ModuleConfigurationPersistable"/> for the <paramref name="moduleId"/> in the <paramref name="application"/>.
    /// </summary>
    public ModuleConfigurationPersistable GetInstalledModule(ApplicationPersistable application, string moduleId);

    /// <summary>
    /// Returns the <see cref="ModuleConfigurationPersistable"/> for the modules installed in the <paramref name="application"/>.
    /// </summary>
    public List<ModuleConfigurationPersistable> GetInstalledModules(ApplicationPersistable application, bool throwIfAnyNotFound = false);
}
