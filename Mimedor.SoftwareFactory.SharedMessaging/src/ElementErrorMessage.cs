/*
 * Extends ErrorMessage with application, designer and element identifiers, a display text and a
 * stack trace.
 */
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class ElementErrorMessage : ErrorMessage
{
    public ElementErrorMessage()
    {
    }

    /// <summary>
    /// Message is set through the inherited property. ParentId is not set, so it stays null.
    /// </summary>
    public ElementErrorMessage(string applicationId, string designerId, string elementId, string elementDisplayText, string message, string stackTrace)
    {
        ApplicationId = applicationId;
        DesignerId = designerId;
        ElementId = elementId;
        ElementDisplayText = elementDisplayText;
        StackTrace = stackTrace;
        Message = message;
    }

    public string ApplicationId { get; set; }

    public string DesignerId { get; set; }

    public string ElementId { get; set; }

    public string ElementDisplayText { get; set; }

    public string StackTrace { get; set; }
}
