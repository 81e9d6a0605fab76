using System;
using Mimedor.Engine;

namespace Mimedor.Utils.Logging;

/// <summary>
/// Static log entry point. Messages go to the tracing set by SetTracing and are dropped while
/// none is set (Tracing is then null).
/// </summary>
public static class Log
{
    public static ITracing Tracing { get; private set; }

    public static void SetTracing(ITracing tracing) => Tracing = tracing;

    public static void Debug(string message) => Tracing?.Debug(message);

    public static void Info(string message) => Tracing?.Info(message);

    public static void Warning(string message) => Tracing?.Warning(message);

    public static void Failure(string exceptionMessage) => Tracing?.Failure(exceptionMessage);

    public static void Failure(Exception exception) => Tracing?.Failure(exception);
}
