using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Packaging.Services.Modules
{
    public partial class ModuleInstallationManager
    {
        /// <summary>
        /// Records the changed modules in the application's module list and installs or updates
        /// their designers, designer settings and package references. A change without a
        /// configuration (a cached module left as it was) is skipped.
        /// </summary>
        private void ConfigureModules(ApplicationPersistable application, IEnumerable<ModuleVersionChange> moduleVersionChanges)
        {
            application.UpstallModules(moduleVersionChanges
                .Where(x => x.Configuration != null)
                .Select(x => new ApplicationPersistable.UpstallModule(x.Configuration, x.PreviousVersionConfiguration, x.InstallationSettings))
                .ToArray(), _logger.TrackTask);
        }
    }
}
