using System;
using System.Collections.Generic;

namespace Mimedor.Eventing;

/// <summary>
/// Lets templates and extensions of one application's run publish events to each other, keyed
/// by an identifier or by the payload's type.
/// </summary>
public interface IApplicationEventDispatcher
{
    void Subscribe<TEvent>(Action<TEvent> handler);
    void Subscribe(string eventIdentifier, Action<ApplicationEvent> handler);
    void Subscribe(string eventIdentifier, Action<SolutionEvent> handler);
    void Publish<TEvent>(TEvent payload);
    void Publish(ApplicationEvent @event);
    void Publish(SolutionEvent @event);
    void Publish(string eventIdentifier, IDictionary<string, string> @event);
    void Publish(string eventIdentifier, Dictionary<string, string> @event);
}
