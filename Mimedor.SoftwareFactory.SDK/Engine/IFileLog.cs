using Mimedor.Templates;

namespace Mimedor.Engine;

/// <summary>
/// What the output log recorded about a file in an earlier run.
/// </summary>
public interface IFileLog
{
    string FilePath { get; }
    bool IsIgnored { get; }
    string CorrelationId { get; }
    string ProjectId { get; }
    string TemplateVersion { get; }
    OverwriteBehaviour OverwriteBehaviour { get; }
}
