/*
 * Runs a delegate against a module server address behind a health check, in a value-returning form
 * and a void form. The cancellation token is passed into the delegate.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Packaging.HttpClients;

public interface IModuleServerHelper
{
    Task<TReturn> PerformWithHealthCheck<TReturn>(string moduleServerAddress, CancellationToken cancellationToken, System.Func<CancellationToken, Task<TReturn>> @delegate);
    Task PerformWithHealthCheck(string moduleServerAddress, CancellationToken cancellationToken, System.Func<CancellationToken, Task> @delegate);
}
