/*
 * Routes typed events between output targets, grouping them by the container each target belongs
 * to. On files a handler under the pair of event data type and the target's container. Emit first
 * runs the handlers of the sender's container. It then moves outward, round by round, to the
 * containers that reference the previous round's containers. It stops when a round finds no more
 * containers or when a handler calls StopPropagation. Both methods need OutputTargets.BuildLookups
 * to have run, because GetContainer calls HasReferences, which throws before then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.Engine;

namespace Mimedor.SoftwareFactory.Engine.Runtime
{
    internal class OutputTargetEventEmitter : IOutputTargetEventEmitter
    {
        private readonly OutputTargets _outputTargets;
        private readonly Dictionary<SubscriptionKey, List<Action<object>>> _handlersByTypeAndContainer = new();

        public OutputTargetEventEmitter(
            OutputTargets outputTargets)
        {
            _outputTargets = outputTargets;
        }

        public void On<TEventData>(IOutputTargetManager outputTarget, Action<IOutputTargetEvent<TEventData>> handler)
        {
            var subscriptionKey = new SubscriptionKey(typeof(TEventData), GetContainer(outputTarget));

            if (!_handlersByTypeAndContainer.TryGetValue(subscriptionKey, out var handlers))
            {
                handlers = [];
                _handlersByTypeAndContainer.Add(subscriptionKey, handlers);
            }

            // The untyped wrapper casts back to the typed event; this holds because an event is
            // only dispatched to lists keyed by its own data type.
            handlers.Add(@event => handler((IOutputTargetEvent<TEventData>)@event));
        }

        public void Emit<TEventData>(IOutputTargetManager sender, TEventData eventData) where TEventData : class
        {
            var type = typeof(TEventData);
            var @event = new OutputTargetEvent<TEventData>(sender, eventData);
            var targetsToEmitTo = new[] { GetContainer(sender) };

            while (targetsToEmitTo.Length != 0)
            {
                foreach (var emitTo in targetsToEmitTo)
                {
                    if (_handlersByTypeAndContainer.TryGetValue(new(type, emitTo), out var handlers))
                    {
                        foreach (var handler in handlers)
                        {
                            handler(@event);
                        }
                    }
                }

                // The stop flag is checked only after a whole round, so every container at the
                // same level still receives the event.
                if (@event.ShouldStopPropagation)
                {
                    break;
                }

                // A null container has no referencing containers, so an emit that starts from a
                // target with no container ends after one round.
                targetsToEmitTo = targetsToEmitTo.SelectMany(x => x != null ? _outputTargets.GetReferencing(x) : []).ToArray();
            }
        }

        private record SubscriptionKey(Type Type, IOutputTargetContainerManager Container);

        private class OutputTargetEvent<TEventData> : IOutputTargetEvent<TEventData>
        {
            public OutputTargetEvent(IOutputTarget sender, TEventData data)
            {
                Sender = sender;
                Data = data;
            }

            public IOutputTarget Sender { get; }

            public void StopPropagation()
            {
                ShouldStopPropagation = true;
            }

            public TEventData Data { get; }
            public bool ShouldStopPropagation { get; private set; }
        }

        /// <summary>
        /// Gives null when the set has no references or the target has no container, so all such
        /// targets share one null-keyed subscription bucket.
        /// </summary>
        private IOutputTargetContainerManager GetContainer(IOutputTargetManager outputTarget)
        {
            return _outputTargets.HasReferences() 
                   && _outputTargets.TryGetContainer(outputTarget, out var container) ? container : null;
        }
    }
}
