using System.Collections.Generic;

namespace Mimedor.Eventing;

/// <summary>
/// An event that concerns the whole solution.
/// </summary>
public class SolutionEvent
{
    public SolutionEvent(string eventIdentifier, IDictionary<string, string> additionalInfo)
    {
        EventIdentifier = eventIdentifier;
        AdditionalInfo = additionalInfo;
    }

    public string EventIdentifier { get; }
    public IDictionary<string, string> AdditionalInfo { get; }
}
