/*
 * Wires domain publishing into a Unity container and registers process managers so the dispatcher
 * can find them through their handler interfaces. One container-controlled dispatcher is
 * registered and handed to DomainPublisher. Each closed IEventHandler<> interface gets a
 * registration named after the process manager's full name, because Unity's ResolveAll returns
 * only named registrations. Each IRequestResponseHandler<,> gets the default unnamed registration,
 * so a later process manager handling the same request replaces it. Both kinds resolve the
 * concrete type, so its own lifetime manager applies.
 */
using System;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.BralaVo.Common.Publishing.Handlers;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Mimedor.SoftwareFactory;

public static class DomainUnityExtensions
{
    public static void SetupDomainPublishing(this IUnityContainer container)
    {
        container.RegisterType<IDomainEventDispatcher, DynamicDomainEventDispatcher>(new ContainerControlledLifetimeManager());
        DomainPublisher.Set(container.Resolve<IDomainEventDispatcher>());
    }

    public static void RegisterProcessManager(this IUnityContainer container, Type processManager, ITypeLifetimeManager lifetimeManager)
    {
        container.RegisterType(processManager, lifetimeManager);
        foreach (var @interface in processManager.GetInterfaces())
        {
            // Non-generic interfaces can match neither handler definition.
            if (!@interface.IsGenericType)
            {
                continue;
            }

            var genericTypeDefinition = @interface.GetGenericTypeDefinition();
            if (genericTypeDefinition == typeof(IEventHandler<>))
            {
                container.RegisterType(
                    @interface,
                    processManager.FullName,
                    injectionMembers: new InjectionMember[]
                    {
                        new InjectionFactory(c => c.Resolve(processManager)),
                    });
                continue;
            }

            if (genericTypeDefinition == typeof(IRequestResponseHandler<,>))
            {
                container.RegisterType(
                    @interface,
                    injectionMembers: new InjectionMember[]
                    {
                        new InjectionFactory(c => c.Resolve(processManager)),
                    });
            }
        }
    }

    public static void RegisterProcessManager(this IUnityContainer container, Type processManager)
    { 
        container.RegisterProcessManager(processManager, new TransientLifetimeManager());
    }
}
