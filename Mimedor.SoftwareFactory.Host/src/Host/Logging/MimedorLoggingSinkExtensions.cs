/*
 * Lets the sink be registered fluently as WriteTo.MimedorLoggingSink(), with an optional format
 * provider that defaults to null.
 */
using System;
using Serilog;
using Serilog.Configuration;

namespace Mimedor.SoftwareFactory.Host.Logging
{
    public static class MimedorLoggingSinkExtensions
    {
        public static LoggerConfiguration MimedorLoggingSink(this LoggerSinkConfiguration loggerConfiguration, IFormatProvider formatProvider = null)
        {
            return loggerConfiguration.Sink(new MimedorLoggingSink(formatProvider));
        }
    }
}
