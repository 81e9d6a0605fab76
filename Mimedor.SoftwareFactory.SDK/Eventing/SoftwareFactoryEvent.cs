using System.Collections.Generic;

namespace Mimedor.Eventing;

/// <summary>
/// An event published through the software factory event dispatcher: an identifier and named
/// values.
/// </summary>
public class SoftwareFactoryEvent
{
    private readonly IDictionary<string, object> _values;

    protected SoftwareFactoryEvent(string eventIdentifier, IDictionary<string, object> values)
    {
        EventIdentifier = eventIdentifier;
        _values = values;
    }

    public string EventIdentifier { get; }

    /// <summary>
    /// The value as text; throws KeyNotFoundException when the event has no such value.
    /// </summary>
    public string GetValue(string key)
    {
        return _values.TryGetValue(key, out var value)
            ? value?.ToString()
            : throw new KeyNotFoundException($"Event {EventIdentifier} has no value for '{key}'.");
    }

    /// <summary>
    /// The value as text, or null when the event has no such value.
    /// </summary>
    public string GetValueOrDefault(string key) => TryGetValue(key);

    public string TryGetValue(string key)
    {
        return _values.TryGetValue(key, out var value) ? value?.ToString() : null;
    }

    /// <summary>
    /// False when the event has no such value or it is not a T (a null value is not a T).
    /// </summary>
    public bool TryGetValue<T>(string key, out T value)
    {
        if (_values.TryGetValue(key, out var found) && found is T typed)
        {
            value = typed;
            return true;
        }

        value = default;
        return false;
    }
}
