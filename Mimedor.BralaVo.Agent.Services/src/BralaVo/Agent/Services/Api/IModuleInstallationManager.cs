using System.Collections.Generic;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;

namespace Mimedor.BralaVo.Agent.Services.Api;

/// <summary>
/// Installs, updates and removes modules for applications, resolving their dependencies.
/// </summary>
public interface IModuleInstallationManager
{
    /// <summary>
    /// Update modules for a specific application
    /// </summary>
    /// <returns> A list of modules that included modules that have been updated or installed. However, an empty list of modules updated adds IGNORED (<see cref="ModuleVersionChange.ChangeType"/>) type modules to the collection.</returns>
    Task<Dictionary<string, List<ModuleVersionChange>>> UpdateModulesAndDependencies(
        IReadOnlyCollection<ModuleInstallationApplication> applications,
        IReadOnlyDictionary<string, string> minimumDependencyVersions,
        bool forceReinstallCache,
        bool forceReinstallMetadata,
        string preferredRepository = null,
        bool isForNewApplication = false);

    /// <summary>
    /// Single-application form of the bulk update; returns the module version changes for that
    /// application only.
    /// </summary>
    Task<List<ModuleVersionChange>> UpdateModulesAndDependencies(ModuleInstallationApplication application, IReadOnlyDictionary<string, string> minimumDependencyVersions, bool forceReinstallCache, bool forceReinstallMetadata, string preferredRepository = null, bool isForNewApplication = false);

    /// <summary>
    /// Updates a module and its dependencies.
    /// </summary>
    Task<List<ModuleVersionChange>> UpdateModuleAndDependencies(
            string applicationId,
            string moduleId,
            string version,
            ModuleInstallationSettings settings,
            bool forceReinstall,
            List<ModuleConfigurationPersistable> alreadyInstalledModules,
            string preferredRepository = null
        );

    /// <summary>
    /// Removes a module.
    /// </summary>
    /// <param name="applicationId">The Identifier of the application to remove the module from.</param>
    /// <param name="moduleId">The module to remove.</param>
    /// <param name="removeDependencies">Indicates whether the module dependencies should be removed as well.</param>
    /// <param name="forceUninstall">Forcing the uninstall despite conflicts</param>
    /// <returns>A list of removed packages.</returns>
    Task<List<ModuleIdentifier>> UninstallModule(string applicationId, string moduleId, bool removeDependencies,
        bool forceUninstall);

    /// <summary>
    /// Returns installed modules that depend on any of the given module ids, which is used to
    /// detect conflicts before uninstalling.
    /// </summary>
    List<ModuleConfigurationPersistable> GetModulesThatDependOn(ApplicationPersistable application,
        List<string> moduleId);

    /// <summary>
    /// Returns dependencies of the given modules that can be removed along with them without
    /// breaking other installed modules.
    /// </summary>
    List<ModuleConfigurationPersistable> GetDependenciesSafeToUninstall(ApplicationPersistable application,
        IEnumerable<string> moduleIds);

    /// <summary>
    /// Orders the given module ids for removal, so that a module is removed before the modules it
    /// depends on.
    /// </summary>
    List<string> GetUninstallOrder(ApplicationPersistable application, IEnumerable<string> moduleIds);

    /// <summary>
    /// Saves a module to the package repository.
    /// </summary>
    /// <param name="file">Package module file contents.</param>
    /// <param name="moduleId">Module id.</param>
    /// <param name="version">Module version.</param>
    void SaveModule(byte[] file, string moduleId, string version);

    /// <summary>
    /// Returns the installed module configuration for the id within the given application.
    /// </summary>
    ModuleConfigurationPersistable GetInstalledModule(ApplicationPersistable application, string moduleId);
    
    /// <summary>
    /// Returns the module settings of every module installed in the application.
    /// </summary>
    List<ApplicationModuleSettingsPersistable> GetAllApplicationSettings(
        ApplicationPersistable application);
}
