/*
 * Registers domain-event and process-manager types with a Unity container. One method wires a
 * single dispatcher and hands it to the static DomainPublisher. The other exposes a process
 * manager under each event-handler and request-response interface it closes.
 */
using System;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Mimedor.BralaVo.Agent.EventPublishing;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.BralaVo.Common.Publishing.Handlers;
using Mimedor.BralaVo.CrossCutting;

namespace Mimedor.BralaVo.Agent.Unity;

public static class DomainUnityExtensions
{
    public static void SetupDomainPublishing(this IUnityContainer container)
    {
        container.RegisterType<IDomainEventDispatcher, DynamicDomainEventDispatcher>(new ContainerControlledLifetimeManager());
        // Resolving here creates the singleton at once, so its dependencies must already be
        // registered.
        DomainPublisher.Set(container.Resolve<IDomainEventDispatcher>());
    }

    public static void RegisterProcessManager(this IUnityContainer container, Type processManager, ITypeLifetimeManager lifetimeManager)
    {
        container.RegisterType(processManager, lifetimeManager);
        foreach (Type interfaceType in processManager.GetInterfaces())
        {
            if (!interfaceType.IsGenericType)
            {
                continue;
            }

            Type interfaceDefinition = interfaceType.GetGenericTypeDefinition();
            if (interfaceDefinition == typeof(IEventHandler<>))
            {
                // Named by the manager's full name so that several managers handling one event
                // type can coexist; resolving goes back through the manager's own registration and
                // lifetime.
                container.RegisterType(interfaceType, processManager.FullName, new InjectionFactory(c => c.Resolve(processManager)));
            }
            else if (interfaceDefinition == typeof(IRequestResponseHandler<,>))
            {
                // Unnamed, so a later manager for the same request and response types replaces
                // this one.
                container.RegisterType(interfaceType, new InjectionFactory(c => c.Resolve(processManager)));
            }
        }
    }

    public static void RegisterProcessManager(this IUnityContainer container, Type processManager)
    {
        container.RegisterProcessManager(processManager, new TransientLifetimeManager());
    }
}
