/*
 * Dispatch entry point: Request awaits one typed response, while Publish sends an event and
 * returns no result.
 */
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Common.Publishing;

public interface IDomainEventDispatcher
{
    Task<TResponse> Request<TResponse>(IDomainRequest<TResponse> request);
    Task Publish(IDomainEvent @event);
}
