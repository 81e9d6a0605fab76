/*
 * Publish and subscribe contract over IIpcEvent payload types; Subscribe returns a System.Action
 * to its caller.
 */
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.NodeIpcProxies
{
    public interface IEventAggregator
    {
        void Publish<T>(T payload) where T : IIpcEvent;
        System.Action Subscribe<T>(System.Action<T> callback) where T : IIpcEvent;
    }
}
