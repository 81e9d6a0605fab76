using System.Collections.Generic;

namespace Mimedor.Eventing;

/// <summary>
/// An event raised within one application's run.
/// </summary>
public class ApplicationEvent
{
    public ApplicationEvent(string eventIdentifier, IDictionary<string, string> additionalInfo)
    {
        EventIdentifier = eventIdentifier;
        AdditionalInfo = additionalInfo;
    }

    public string EventIdentifier { get; }
    public IDictionary<string, string> AdditionalInfo { get; }
}
