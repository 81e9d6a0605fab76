/*
 * Keeps a list of SoftwareFactoryEvent handlers for each identifier and calls them in order when
 * an event with that identifier is published. Identifiers are lowercased on both subscribe and
 * publish, so "Foo.Bar" and "foo.bar" reach the same handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.Eventing;

namespace Mimedor.SoftwareFactory.Eventing
{
    public class SoftwareFactoryEventDispatcher : ISoftwareFactoryEventDispatcher
    {
        private readonly Dictionary<string, List<Action<SoftwareFactoryEvent>>> _eventSubscriptions;

        public SoftwareFactoryEventDispatcher()
        {
            _eventSubscriptions = new Dictionary<string, List<Action<SoftwareFactoryEvent>>>();
        }

        public void Subscribe(string eventIdentifier, Action<SoftwareFactoryEvent> handler)
        {
            if (!_eventSubscriptions.ContainsKey(eventIdentifier.ToLower()))
            {
                _eventSubscriptions[eventIdentifier.ToLower()] = new List<Action<SoftwareFactoryEvent>>();
            }
            _eventSubscriptions[eventIdentifier.ToLower()].Add(handler);
        }

        public void Publish(SoftwareFactoryEvent @event)
        {
            // An identifier with no subscribers is ignored without error.
            if (_eventSubscriptions.ContainsKey(@event.EventIdentifier.ToLower()))
            {
                foreach (var @delegate in _eventSubscriptions[@event.EventIdentifier.ToLower()])
                {
                    @delegate(@event);
                }
            }
        }

        public void Publish(string eventIdentifier, IDictionary<string, string> payload)
        {
            // The string payload is copied into a new Dictionary<string, object> to fit the
            // SoftwareFactoryEventV2 constructor.
            Publish(new SoftwareFactoryEventV2(eventIdentifier, payload.ToDictionary<KeyValuePair<string, string>, string, object>(x => x.Key, x => x.Value)));
        }
    }
}
