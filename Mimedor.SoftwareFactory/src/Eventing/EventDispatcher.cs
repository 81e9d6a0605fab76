/*
 * Routes events to handlers by a string key, synchronously and in process. Each key maps to a list
 * of handlers wrapped as Action<object>; Subscribe appends to that list and Publish invokes it in
 * subscription order. A key is either an event's EventIdentifier or a type's full name, depending
 * on the overload used. A handler registered one way is not reached by a publish made the other
 * way.
 */
using System;
using System.Collections.Generic;
using Mimedor.Eventing;

namespace Mimedor.SoftwareFactory.Eventing
{
    public class EventDispatcher : IApplicationEventDispatcher
    {
        /// <summary>
        /// Keys compare case-sensitively with the default string comparer.
        /// </summary>
        private readonly Dictionary<string, List<Action<object>>> _eventSubscriptions;

        public EventDispatcher()
        {
            _eventSubscriptions = new Dictionary<string, List<Action<object>>>();
        }

        public void Subscribe<TEvent>(Action<TEvent> handler)
        {
            // Keyed by the type's full name, so it pairs with Publish<TEvent>(payload) and not
            // with publishes by EventIdentifier.
            Subscribe(typeof(TEvent).FullName, handler);
        }

        public void Subscribe(string eventIdentifier, Action<ApplicationEvent> handler)
        {
            Subscribe<ApplicationEvent>(eventIdentifier, handler);
        }

        public void Subscribe(string eventIdentifier, Action<SolutionEvent> handler)
        {
            Subscribe<SolutionEvent>(eventIdentifier, handler);
        }

        public void Subscribe<T>(string eventIdentifier, Action<T> handler)
        {
            if (!_eventSubscriptions.ContainsKey(eventIdentifier))
            {
                _eventSubscriptions[eventIdentifier] = new List<Action<object>>();
            }
            // The cast runs at publish time: a payload that is not a T throws InvalidCastException
            // there, and the exception stops the remaining handlers.
            _eventSubscriptions[eventIdentifier].Add((o) => { handler((T)o); });
        }

        public void Publish(SolutionEvent @event)
        {
            Publish(@event.EventIdentifier, @event);
        }

        public void Publish(ApplicationEvent @event)
        {
            Publish(@event.EventIdentifier, @event);
        }

        /// <summary>
        /// Both dictionary overloads wrap the data in an ApplicationEvent and route it by its
        /// EventIdentifier.
        /// </summary>
        void IApplicationEventDispatcher.Publish(string eventIdentifier, IDictionary<string, string> @event)
        {
            Publish(new ApplicationEvent(eventIdentifier, @event));
        }

        void IApplicationEventDispatcher.Publish(string eventIdentifier, Dictionary<string, string> @event)
        {
            Publish(new ApplicationEvent(eventIdentifier, @event));
        }
        
        public void Publish<TEvent>(string eventIdentifier, TEvent payload)
        {
            if (_eventSubscriptions.ContainsKey(eventIdentifier))
            {
                foreach (var @delegate in _eventSubscriptions[eventIdentifier])
                {
                    @delegate(payload);
                }
            }
        }
        public void Publish<TEvent>(TEvent payload)
        {
            // An ApplicationEvent payload also reaches handlers registered under the
            // ApplicationEvent type name, and these run before the handlers for TEvent's own name.
            if (payload is ApplicationEvent applicationEvent 
                && _eventSubscriptions.ContainsKey(typeof(ApplicationEvent).FullName))
            {
                foreach (var @delegate in _eventSubscriptions[typeof(ApplicationEvent).FullName])
                {
                    @delegate(applicationEvent);
                }
            }
            if (_eventSubscriptions.ContainsKey(typeof(TEvent).FullName))
            {
                foreach (var @delegate in _eventSubscriptions[typeof(TEvent).FullName])
                {
                    @delegate(payload);
                }
            }
        }
    }
}
