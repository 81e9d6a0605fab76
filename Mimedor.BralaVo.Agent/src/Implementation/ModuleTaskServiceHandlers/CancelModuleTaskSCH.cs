/*
 * Stops a running module task by handing its task id to ModuleTaskAgentManager.Shutdown; the
 * cancellation token is not used.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Agent.Implementation.ModuleTaskServiceHandlers
{
    public class CancelModuleTaskSCH
    {
        public CancelModuleTaskSCH(

            )
        {

        }

        public async Task Handle(string taskId,
            CancellationToken cancellationToken = default)
        {
            ModuleTaskAgentManager.Shutdown(taskId);
        }
    }
}
