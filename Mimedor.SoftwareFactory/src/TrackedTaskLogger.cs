/*
 * Implements the tracing interface by turning each log call into a host message whose ParentId is
 * the owning task's message id, so the output appears under that task. Failures get a short
 * message for expected exceptions and full detail otherwise, with a fallback report if producing
 * that text throws.
 */
using System;
using Mimedor.Engine;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.SoftwareFactory;

public class TrackedTaskLogger : ITracing
{
    private readonly Guid _taskMessageId;
    private readonly IMessagingClient _messagingClient;

    public TrackedTaskLogger(Guid taskMessageId, IMessagingClient messagingClient)
    {
        _taskMessageId = taskMessageId;
        _messagingClient = messagingClient;
    }

    public void Debug(string message)
    {
        _messagingClient.Send(new DebugMessage { Message = message, ParentId = _taskMessageId });
    }

    public void Failure(Exception exception)
    {
        try
        {
            // For ExpectedException only the innermost exception's message is sent; anything else
            // sends ToString, which includes the type, message and stack trace.
            _messagingClient.Send(new ErrorMessage { Message = exception is ExpectedException ? exception.GetBaseException().Message : exception.ToString(), ParentId = _taskMessageId });
        }
        catch (Exception handlingException)
        {
            // Reached when building or sending the first report throws; this report lists each
            // message in the exception chain plus the handling error, and it sets no ParentId.
            _messagingClient.Send(new ErrorMessage
            {
                Message =
                    $$"""
                      Failed to resolve stacktrace for exception that was thrown.
                          This is likely due to a missing dll dependency in your module.
                          Contact support@vendor.example if unsure how to resolve this issue.

                          Original exception messages: {{GetExceptionMessages(exception)}}

                          Reason for this error:
                      {{handlingException}}
                      """
            });
        }
    }

    /// <summary>
    /// Walks the InnerException chain from the outermost exception; for an outer "A" wrapping "B"
    /// it returns "-&gt; A" and then "-&gt; B", each on its own indented line.
    /// </summary>
    private static string GetExceptionMessages(Exception e)
    {
        var innerException = e;
        var output = "";
        while (innerException != null)
        {
            output += $"\n        -> {innerException.Message}";
            innerException = innerException.InnerException;
        }

        return output;
    }

    public void Failure(string exceptionMessage)
    {
        _messagingClient.Send(new ErrorMessage { Message = exceptionMessage, ParentId = _taskMessageId });
    }

    public void Info(string message)
    {
        _messagingClient.Send(new InformationMessage { Message = message, ParentId = _taskMessageId });
    }

    public void Warning(string message)
    {
        // Unlike the other levels, warnings are also echoed to the console.
        Console.WriteLine(message);
        _messagingClient.Send(new WarningMessage { Message = message, ParentId = _taskMessageId });
    }
}
