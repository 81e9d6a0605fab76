using Mimedor.Templates;

namespace Mimedor.Engine;

/// <summary>
/// The output log of the previous run.
/// </summary>
public interface IExecutionOutputLog
{
    /// <summary>
    /// Null when the previous run did not output the template's file.
    /// </summary>
    IFileLog TryGetFileLog(ITemplate template);
    IFileLog TryGetFileLog(string filePath, string correlationId);
}
