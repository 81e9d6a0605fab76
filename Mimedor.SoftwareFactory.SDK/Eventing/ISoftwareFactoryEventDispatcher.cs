using System;
using System.Collections.Generic;

namespace Mimedor.Eventing;

/// <summary>
/// Carries file commands and output updates from the output manager and extensions to the change
/// manager.
/// </summary>
public interface ISoftwareFactoryEventDispatcher
{
    void Subscribe(string eventIdentifier, Action<SoftwareFactoryEvent> handler);
    void Publish(SoftwareFactoryEvent @event);
    void Publish(string eventIdentifier, IDictionary<string, string> payload);
}
