/*
 * Carries one IIpcEvent describing an error raised for a single element within a designer of an
 * application, with its message and stack trace.
 */
using System;

namespace Mimedor.BralaVo.Agent.Events;

public class ElementErrorMessage : IIpcEvent
{
#pragma warning disable CS8618, CS9264
    /// <summary>
    /// Leaves every property unset, so code using this constructor must fill the properties through
    /// their setters.
    /// </summary>
    public ElementErrorMessage()
#pragma warning restore CS8618, CS9264
    {
    }

    /// <summary>
    /// Sets every property except ContextId, which stays null until assigned separately.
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
    public string Message { get; set; }
    public string StackTrace { get; set; }
    public string ContextId { get; set; }
}
