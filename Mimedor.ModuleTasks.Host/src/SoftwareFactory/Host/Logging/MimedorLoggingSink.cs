/*
 * Forwards Serilog events to Mimedor.Utils.Logging.Log. The extension registers the sink at
 * Verbose, so every level reaches Emit. Emit renders the message, appends any exception on a new
 * line and calls the matching Log method.
 */
using System;
using Mimedor.Utils;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Mimedor.SoftwareFactory.Host.Logging;

public class MimedorLoggingSink : ILogEventSink
{

    private readonly IFormatProvider _formatProvider;

    public MimedorLoggingSink(IFormatProvider formatProvider)
    {
        _formatProvider = formatProvider;
    }

    public void Emit(LogEvent logEvent)
    {
        var log = Mimedor.Utils.Logging.Log.Tracing;
        // Events are dropped without error while Log.Tracing is null, so nothing is written until
        // that tracing log exists.
        if (log == null)
        {
            return;
        }

        var message = logEvent.Exception == null
            ? logEvent.RenderMessage(_formatProvider)
            : logEvent.RenderMessage(_formatProvider) + Environment.NewLine + logEvent.Exception;

        // Six Serilog levels collapse into four calls: Verbose and Debug both go to Debug, and
        // Error and Fatal both go to Failure.
        switch (logEvent.Level)
        {
            case LogEventLevel.Verbose:
            case LogEventLevel.Debug:
                Mimedor.Utils.Logging.Log.Debug(message);
                break;

            case LogEventLevel.Information:
                Mimedor.Utils.Logging.Log.Info(message);
                break;

            case LogEventLevel.Warning:
                Mimedor.Utils.Logging.Log.Warning(message);
                break;

            case LogEventLevel.Error:
            case LogEventLevel.Fatal:
                Mimedor.Utils.Logging.Log.Failure(message);
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}

public static class MimedorLoggingSinkExtensions
{
    public static LoggerConfiguration MimedorLoggingSink(
        this LoggerSinkConfiguration loggerConfiguration,
        IFormatProvider formatProvider = null)
    {
        return loggerConfiguration.Sink(new MimedorLoggingSink(formatProvider), LogEventLevel.Verbose);
    }
}
