/*
 * Registers typed event handlers per output target and emits event data from a sender target; the
 * emitted data must be a reference type.
 */
using System;
using Mimedor.Engine;

namespace Mimedor.SoftwareFactory.Engine.Runtime
{
    public interface IOutputTargetEventEmitter
    {
        void On<TEventData>(IOutputTargetManager outputTarget, Action<IOutputTargetEvent<TEventData>> handler);
        void Emit<TEventData>(IOutputTargetManager sender, TEventData eventData) 
            where TEventData : class;
    }
}
