/*
 * Serilog sink that renders each event and forwards it to Utils.Logging.Log at a matching
 * severity, so Serilog calls made in the host end up in the program's own log.
 */
using System;
using Serilog.Core;
using Serilog.Events;

namespace Mimedor.SoftwareFactory.Host.Logging
{
    public class MimedorLoggingSink : ILogEventSink
    {
        /// <summary>
        /// May be null, because the registration extension defaults it to null; it is only passed
        /// on to RenderMessage.
        /// </summary>
        private readonly IFormatProvider _formatProvider;

        public MimedorLoggingSink(IFormatProvider formatProvider)
        {
            _formatProvider = formatProvider;
        }

        /// <summary>
        /// Drops events until Utils.Logging.Log.Tracing is set, so anything logged earlier is lost. Verbose
        /// maps to Debug, and both Error and Fatal map to Failure.
        /// </summary>
        public void Emit(LogEvent logEvent)
        {
            if (Utils.Logging.Log.Tracing == null)
            {
                return;
            }

            // When the event carries an exception, the exception text is appended on a new line
            // after the rendered message.
            var message = logEvent.Exception == null
                ? logEvent.RenderMessage(_formatProvider)
                : logEvent.RenderMessage(_formatProvider) + Environment.NewLine + logEvent.Exception;
            switch (logEvent.Level)
            {
                case LogEventLevel.Verbose:
                case LogEventLevel.Debug:
                    Utils.Logging.Log.Debug(message);
                    break;
                case LogEventLevel.Information:
                    Utils.Logging.Log.Info(message);
                    break;
                case LogEventLevel.Warning:
                    Utils.Logging.Log.Warning(message);
                    break;
                case LogEventLevel.Error:
                case LogEventLevel.Fatal:
                    Utils.Logging.Log.Failure(message);
                    break;
                default:
                    // Reached only for a level value outside the six Serilog defines; the
                    // exception is thrown from inside the logging call.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
