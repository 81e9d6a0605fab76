/*
 * Routes domain requests and events to handlers resolved from the container at call time, closing
 * the generic interfaces over the message's runtime type. A request goes to the single default
 * request handler. An event goes to every named event handler, awaited one after another.
 */
using System.Dynamic;
using System.Threading.Tasks;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.BralaVo.Common.Publishing.Handlers;
using Unity;

namespace Mimedor.SoftwareFactory;

public class DynamicDomainEventDispatcher : IDomainEventDispatcher
{
    private readonly IUnityContainer _handlerFactory;

    public DynamicDomainEventDispatcher(IUnityContainer handlerFactory)
    {
        _handlerFactory = handlerFactory;
    }

    public async Task<TResponse> Request<TResponse>(IDomainRequest<TResponse> request)
    {
        var handlerType = typeof(IRequestResponseHandler<,>).MakeGenericType(request.GetType(), typeof(TResponse));
        var requestHandler = _handlerFactory.Resolve(handlerType);

        // Dynamic binding calls Handle on a handler type that is only known at run time.
        return await ((dynamic)requestHandler).Handle((dynamic)request);
    }

    public async Task Publish(IDomainEvent @event)
    {
        var handlerTypes = typeof(IEventHandler<>).MakeGenericType(@event.GetType());
        var eventHandlers = _handlerFactory.ResolveAll(handlerTypes);
        foreach (var eventHandler in eventHandlers)
        {
            await ((dynamic)eventHandler).Handle((dynamic)@event);
        }
    }
}
