/*
 * Contract for asynchronously handling one event type; because it is contravariant, a handler for
 * a base type also accepts derived events.
 */
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Common.Publishing.Handlers;

public interface IEventHandler<in TEvent>
{
    Task Handle(TEvent @event);
}
