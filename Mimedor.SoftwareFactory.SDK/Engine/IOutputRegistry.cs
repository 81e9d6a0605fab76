using Mimedor.Templates;

namespace Mimedor.Engine;

/// <summary>
/// Lets a module task register files for the engine to stage, confirm and write once the task
/// has run.
/// </summary>
public interface IOutputRegistry
{
    void Register(ITemplate template);
    /// <summary>
    /// Outputs the content to the file at the path.
    /// </summary>
    void Register(string filePath, string content);
}
