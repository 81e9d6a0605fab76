using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Services.Api;
using NuGet.Versioning;
using InstalledModule = Mimedor.BralaVo.Agent.Persistence.Model.Module.InstalledModule;

namespace Mimedor.BralaVo.Agent.Implementation.SoftwareFactoryServiceHandlers
{
    public class CancelSCH
    {
        private readonly ISolutionContext _solutionContext;

        public CancelSCH(ISolutionContext solutionContext)
        {
            _solutionContext = solutionContext;
        }

        public async Task Handle(string taskId, CancellationToken cancellationToken = default)
        {
            // Newer Mimedor.Common versions, 3.9.1-pre.0 and up, support a proper cancel. A missing
            // module, or a version that will not parse, falls back to shutting the process down.
            var moduleCommon = _solutionContext.Application.Modules.FirstOrDefault(x =>
                x.ModuleId == "Mimedor.Common");
            if (moduleCommon != null && NuGetVersion.TryParse(moduleCommon.Version, out var installedVersion) && installedVersion >= NuGetVersion.Parse("3.9.1-pre.0"))
            {
                SoftwareFactoryProcessManager.Cancel(taskId);
            }
            else
            {
                SoftwareFactoryProcessManager
                    .GetInstance(taskId)
                    .ShutDown(); // we're hard resetting here because "cancel" is not really a supportable notion, as you cannot halt a software factory run midway through due to the way it stores changes in the metadata. If this behaviour needs to change in the future, this is the place to do it
            }
        }
    }
}
