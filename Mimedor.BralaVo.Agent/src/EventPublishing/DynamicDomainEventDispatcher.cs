/*
 * Routes domain requests and events to handlers resolved from a Unity container at run time. The
 * closed handler interface is built from the message's runtime type, resolved, and then invoked
 * through dynamic dispatch, so the Handle overload is picked by the actual message type.
 */
using System;
using System.Threading.Tasks;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.BralaVo.Common.Publishing.Handlers;
using Unity;

namespace Mimedor.BralaVo.Agent.EventPublishing
{
    public class DynamicDomainEventDispatcher : IDomainEventDispatcher
    {
        private readonly IUnityContainer _handlerFactory;

        public DynamicDomainEventDispatcher(IUnityContainer handlerFactory)
        {
            _handlerFactory = handlerFactory;
        }

        public async Task<TResponse>  Request<TResponse>(IDomainRequest<TResponse> request)
        {
            var handlerType = typeof(IRequestResponseHandler<,>).MakeGenericType(request.GetType(), typeof(TResponse));
            var handler = _handlerFactory.Resolve(handlerType);
            var task = ((dynamic) handler).Handle((dynamic) request);
            return await task;
        }

        public async Task Publish(IDomainEvent @event)
        {
            var handlerType = typeof(IEventHandler<>).MakeGenericType(@event.GetType());
            var handlers = _handlerFactory.ResolveAll(handlerType);
            foreach (var handler in handlers)
            {
                var task = ((dynamic) handler).Handle((dynamic) @event);
                // Handlers run one at a time. Each is awaited before the next starts, so an
                // exception stops the rest.
                await task;
            }
        }
    }
}
