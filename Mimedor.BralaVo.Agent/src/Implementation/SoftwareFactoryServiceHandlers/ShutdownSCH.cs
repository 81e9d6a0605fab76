/*
 * Shuts down the software factory process registered under the given task id; the cancellation
 * token is not used.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Agent.Implementation.SoftwareFactoryServiceHandlers
{
    public class ShutdownSCH
    {
        public ShutdownSCH(

            )
        {

        }

        public async Task Handle(
            string taskId,
            CancellationToken cancellationToken = default)
        {
            SoftwareFactoryProcessManager.Shutdown(taskId);
        }
    }
}
