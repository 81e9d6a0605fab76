using System;
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

/// <summary>
/// This message should be used for giving a clear and succinct description of an error and where it was found together 
/// with the useful console.writeline's of the exception stack trace for troubleshooting purposes.
/// </summary>
[XmlRoot]
public class FriendlyErrorMessage : ErrorMessage
{
    /// <summary>
    /// The StackTrace property is declared again here, separate from the one in
    /// ElementErrorMessage.
    /// </summary>
    public FriendlyErrorMessage()
    {
    }

    public FriendlyErrorMessage(string message, string stackTrace, Guid? parentId = null)
    {
        Message = message;
        StackTrace = stackTrace;
        ParentId = parentId;
    }

    public string StackTrace { get; set; }
}
