using System;
using Mimedor.Metadata.Models;

namespace Mimedor.Exceptions;

/// <summary>
/// An error raised for a model item; it names the item, its package's application and designer.
/// </summary>
public class ElementException : Exception
{
    public ElementException(ICanBeReferencedType element, string message, Exception innerException = null)
        : base(message, innerException)
    {
        ElementId = element?.Id;
        ElementDisplayText = element?.DisplayText ?? element?.Name;
        ApplicationId = element?.Package?.ApplicationId;
        DesignerId = element?.Package?.DesignerId;
    }

    public string ElementId { get; }
    public string ElementDisplayText { get; }
    public string ApplicationId { get; }
    public string DesignerId { get; }
}
