/*
 * Scopes a shared event aggregator to one context id: published events are stamped with that id,
 * and subscribers receive only events whose ContextId matches it, so several contexts can share
 * one inner aggregator.
 */
using System;
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Events;
using Mimedor.BralaVo.Agent.NodeIpcProxies;

namespace Mimedor.BralaVo.Agent;

public class ContextFilteringEventAggregator : IEventAggregator
{
    private readonly IEventAggregator _eventAggregator;
    private readonly string _contextId;
    private readonly ICollection<object> _references = new List<object>();

    public ContextFilteringEventAggregator(IEventAggregator eventAggregator, string contextId)
    {
        _eventAggregator = eventAggregator;
        _contextId = contextId;
    }

    public void Publish<T>(T payload) where T : IIpcEvent
    {
        // Overwrites any id the caller set, so every published event carries this wrapper's
        // context.
        payload.ContextId = _contextId;
        _eventAggregator.Publish(payload);
    }

    public Action Subscribe<T>(Action<T> callback) where T : IIpcEvent
    {
        Action<T> filteredCallback = payload =>
        {
            if (payload.ContextId == _contextId)
            {
                callback(payload);
            }
        };
        // Holds the wrapping lambda for as long as this object lives.
        _references.Add(filteredCallback);
        return _eventAggregator.Subscribe(filteredCallback);
    }
}
