/*
 * Adapts the Unity container to IServiceProvider, answering each GetService call by resolving the
 * requested type from that container.
 */
using System;
using Unity;

namespace Mimedor.BralaVo.Agent.Unity;

public class UnityServiceProvider : IServiceProvider
{
    private readonly IUnityContainer _container;

    public UnityServiceProvider(IUnityContainer container)
    {
        _container = container;
    }

    public object GetService(Type serviceType)
    {
        return _container.Resolve(serviceType);
    }
}
