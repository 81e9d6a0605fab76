/*
 * Declares asynchronous migration runs for an application's modules: on install, on uninstall, and
 * when a module changes version.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Agent.Services.Api;

public interface IModuleMigrationService
{
    Task RunOnInstallMigrations(string applicationId, IReadOnlyCollection<string> moduleIds);
    /// <summary>
    /// Each tuple names one module with the version it moves from and the version it moves to.
    /// </summary>
    Task RunVersionChangeMigrations(string applicationId, IReadOnlyCollection<(string moduleId, string fromVersion, string toVersion)> modules);
    Task RunOnUninstallMigrations(string applicationId, IReadOnlyCollection<string> moduleIds);

}
