/*
 * Implements tracing and logging by publishing each call to the event aggregator as a console
 * output message at the level that matches the method. Failure(Exception) publishes the
 * exception's full ToString text, which includes the stack trace, and not just its message.
 */
using System;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.IpcEvents;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using ILog = Mimedor.BralaVo.CrossCutting.ILog;

namespace Mimedor.BralaVo.Agent.Utils;

public class ConsoleMessagingTracer : ITracing, ILog
{
    private readonly IEventAggregator _eventAggregator;

    public ConsoleMessagingTracer(IEventAggregator eventAggregator)
    {
        _eventAggregator = eventAggregator;
    }

    public void Debug(string message)
    {
        _eventAggregator.Publish(ConsoleOutputMessage.Debug(message));
    }

    public void Failure(Exception exception)
    {
        _eventAggregator.Publish(ConsoleOutputMessage.Error(exception.ToString()));
    }

    public void Failure(string exceptionMessage)
    {
        _eventAggregator.Publish(ConsoleOutputMessage.Error(exceptionMessage));
    }

    public void Info(string message)
    {
        _eventAggregator.Publish(ConsoleOutputMessage.Info(message));
    }

    public void Warning(string message)
    {
        _eventAggregator.Publish(ConsoleOutputMessage.Warn(message));
    }
}
