using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using InstalledModule = Mimedor.BralaVo.Agent.Persistence.Model.Module.InstalledModule;

namespace Mimedor.BralaVo.Agent.Implementation.SoftwareFactoryServiceHandlers
{
    public class RestartSCH
    {
        private readonly ISolutionContext _solutionContext;
        private readonly RunSCH _runSCH;

        public RestartSCH(
            ISolutionContext solutionContext,
            RunSCH runSCH)
        {
            _solutionContext = solutionContext;
            _runSCH = runSCH;
        }

        public async Task Handle(string taskId, string accessToken, bool attachDebugger, CancellationToken cancellationToken = default)
        {
            // Uses the same Mimedor.Common version gate as cancel. At 3.9.1-pre.0 and above the
            // process manager restarts the task itself.
            var moduleCommon = _solutionContext.Application.Modules.FirstOrDefault(x =>
                x.ModuleId == "Mimedor.Common");
            if (moduleCommon != null && NuGetVersion.TryParse(moduleCommon.Version, out var installedVersion) && installedVersion >= NuGetVersion.Parse("3.9.1-pre.0"))
            {
                SoftwareFactoryProcessManager.Restart(taskId, attachDebugger);
            }
            else
            {
                SoftwareFactoryProcessManager
                    .GetInstance(taskId)
                    ?.ShutDown(); // we're hard resetting here because "cancel" is not really a supportable notion, as you cannot halt a software factory run midway through due to the way it stores changes in the metadata. If this behaviour needs to change in the future, this is the place to do it

                // On older modules a restart means a full shutdown followed by a new run for the
                // current solution file and application, using the same task id.
                await _runSCH.Handle(taskId, accessToken, _solutionContext.AbsoluteFilePath, _solutionContext.Application.Id, attachDebugger, cancellationToken);
            }
        }
    }
}
