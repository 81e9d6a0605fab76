/*
 * Joins in-process event delivery with an IPC channel. Publish delivers an event synchronously to
 * local subscribers and then hands it to the IPC callback installed by EnsureInitialized. Receive
 * turns incoming JSON back into an event and delivers it only locally. An incoming identifier is
 * matched against the simple names of types already used in Publish or Subscribe, and identifiers
 * with no match are dropped. A single instance is resolved from the Unity container in the static
 * constructor, and EnsureInitialized must run once before any Publish.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Events;
using Mimedor.BralaVo.Agent.Unity;
using Newtonsoft.Json;
using Unity;

namespace Mimedor.BralaVo.Agent.NodeIpcProxies;

public class IpcBridgingEventAggregator : IEventAggregator
{
    private static readonly IpcBridgingEventAggregator InstancePrivate;
    private Action<IIpcEvent> _publishToIpc = null;

    private readonly ConcurrentDictionary<string, Type> _knownTypes = new ConcurrentDictionary<string, Type>();
    private readonly InternalEventAggregator _internalEventAggregator = new InternalEventAggregator();

    static IpcBridgingEventAggregator()
    {
        InstancePrivate = UnityConfig.GetConfiguredContainer().Resolve<IpcBridgingEventAggregator>();
    }

    public static IEventAggregator Instance => InstancePrivate;

    /// <summary>
    /// May be called only once; a second call throws. The Task returned by the callback is not
    /// awaited, so Publish does not wait for IPC delivery to finish.
    /// </summary>
    public static void EnsureInitialized(PublishCallback publishCallback)
    {
        if (InstancePrivate._publishToIpc != null)
        {
            throw new InvalidOperationException("Already initialized.");
        }
        InstancePrivate._publishToIpc = payload => publishCallback(payload.EventIdentifier, payload);
    }

    /// <summary>
    /// Runs on a task created with the LongRunning option and returns that task. If no type with a
    /// matching simple name has been registered yet, the payload is ignored without an error.
    /// </summary>
    public Task Receive(string eventIdentifier, string jsonSerializedPayload)
    {
        return Task.Factory.StartNew(() =>
        {
            if (!_knownTypes.TryGetValue(eventIdentifier, out var knownType))
            {
                return;
            }
            var @object = JsonConvert.DeserializeObject(jsonSerializedPayload, knownType);
            _internalEventAggregator.Publish(@object, knownType);
        },
        TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// Registering the same type again does nothing. A different type with the same simple Name,
    /// such as A.Saved and B.Saved, throws, because Receive could not tell the two apart.
    /// </summary>
    private void AddKnownType(Type type)
    {
        ArgumentNullException.ThrowIfNull(type);
        _knownTypes.AddOrUpdate(type.Name, type, (_, alreadyKnownType) =>
        {
            if (alreadyKnownType != type)
            {
                throw new Exception($"Ambiguous type name, '{type.FullName}' conflicts with '{alreadyKnownType.FullName}'.");
            }
            return alreadyKnownType;
        });
    }

    /// <summary>
    /// Throws before registering or delivering anything if EnsureInitialized has not run. Local
    /// handlers run before the event is forwarded to IPC.
    /// </summary>
    public void Publish<T>(T payload) where T : IIpcEvent
    {
        if (_publishToIpc == null)
        {
            throw new InvalidOperationException("_publishToIpc is null");
        }

        AddKnownType(typeof(T));
        _internalEventAggregator.Publish(payload);
        _publishToIpc(payload);
    }

    /// <summary>
    /// Works before EnsureInitialized. Registering the type here is what lets Receive deserialize
    /// events of that type. The returned Action unsubscribes.
    /// </summary>
    public Action Subscribe<T>(Action<T> callback) where T : IIpcEvent
    {
        AddKnownType(typeof(T));
        return _internalEventAggregator.Subscribe(callback);
    }

    /// <summary>
    /// Keeps handlers per exact event type and holds them only through weak references. A callback
    /// delegate that nothing else keeps alive can be collected, and it then stops receiving events
    /// without any error.
    /// </summary>
    private class InternalEventAggregator : IEventAggregator
    {
        private readonly MethodInfo _publishMethodInfo;
        private readonly IDictionary<Type, List<WeakReference<object>>> _registeredHandlers = new Dictionary<Type, List<WeakReference<object>>>();
        private readonly object _lockObject = new object();

        public InternalEventAggregator()
        {
            // Finds the public generic Publish<T>, so that Publish(object, Type) can call it with
            // a type known only at run time. Single throws if there is not exactly one such
            // method.
            _publishMethodInfo = GetType().GetMethods().Single(x => x.IsGenericMethod && x.Name == nameof(Publish));
        }

        public void Publish(object @object, Type type)
        {
            _publishMethodInfo
                .MakeGenericMethod(type)
                .Invoke(this, new object[] { @object });
        }

        public void Publish<T>(T payload) where T : IIpcEvent
        {
            var eventType = typeof(T);
            // Handlers run while the lock is held, so publishers on other threads wait for them.
            // Handlers are found by exact type, so a handler registered for a base type is not
            // called.
            lock (_lockObject)
            {
                PruneEvents(eventType);

                if (!_registeredHandlers.TryGetValue(eventType, out var handlers))
                {
                    return;
                }

                // Iterating over a copy lets a handler subscribe or unsubscribe on the same thread
                // during delivery. The lock is re-entrant, and changing the list directly would
                // otherwise break the enumeration.
                var handlersCopy = handlers.ToArray();
                foreach (var item in handlersCopy)
                {
                    if (!item.TryGetTarget(out var handler))
                    {
                        continue;
                    }
                    ((Action<T>)handler)(payload);
                }
            }
        }

        public Action Subscribe<T>(Action<T> callback) where T : IIpcEvent
        {
            var eventType = typeof(T);
            var weakReference = new WeakReference<object>(callback);
            lock (_lockObject)
            {
                if (!_registeredHandlers.TryGetValue(eventType, out var handlers))
                {
                    handlers = new List<WeakReference<object>>();
                    _registeredHandlers.Add(eventType, handlers);
                }
                handlers.Add(weakReference);
                PruneEvents(eventType);
            }
            // Removes this exact weak reference. Calling the Action a second time does nothing.
            return () =>
            {
                lock (_lockObject)
                {
                    // If pruning has already removed this type's list, there is nothing to remove.
                    if (_registeredHandlers.TryGetValue(eventType, out var currentHandlers))
                    {
                        currentHandlers.Remove(weakReference);
                    }
                    PruneEvents(eventType);
                }
            };
        }

        /// <summary>
        /// Drops references whose targets have been collected, and removes the type's entry once
        /// its list is empty, so unused event types do not keep entries.
        /// </summary>
        private void PruneEvents(Type eventType)
        {
            if (!_registeredHandlers.TryGetValue(eventType, out var handlers))
            {
                return;
            }
            var itemsToPrune = handlers.Where(x => !x.TryGetTarget(out _)).ToArray();
            foreach (var item in itemsToPrune)
            {
                handlers.Remove(item);
            }
            if (handlers.Count == 0)
            {
                _registeredHandlers.Remove(eventType);
            }
        }
    }

    public delegate Task PublishCallback(string eventIdentifier, IIpcEvent payload);
}
