/*
 * A single asynchronous entry point that takes and returns untyped objects, with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Agent.NodeIpcProxies
{
    public interface IInvokable
    {
        Task<object> Invoke(object input, CancellationToken cancellationToken);
    }
}
