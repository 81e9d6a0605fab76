using System.Collections.Generic;

namespace Mimedor.Eventing;

/// <summary>
/// A software factory event whose values may be of any type, such as the bytes of a binary file.
/// </summary>
public class SoftwareFactoryEventV2 : SoftwareFactoryEvent
{
    public SoftwareFactoryEventV2(string eventIdentifier, IDictionary<string, object> eventData)
        : base(eventIdentifier, eventData)
    {
    }
}
