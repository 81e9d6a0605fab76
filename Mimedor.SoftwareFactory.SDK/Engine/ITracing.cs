using System;

namespace Mimedor.Engine;

/// <summary>
/// A log output target at four levels.
/// </summary>
public interface ITracing
{
    void Debug(string message);
    void Info(string message);
    void Warning(string message);
    void Failure(string exceptionMessage);
    void Failure(Exception exception);
}
