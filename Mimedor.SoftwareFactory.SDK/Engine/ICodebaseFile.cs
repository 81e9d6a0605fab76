namespace Mimedor.Engine;

/// <summary>
/// A generated file of the application, with its path relative to the output root.
/// </summary>
public interface ICodebaseFile
{
    string FilePath { get; set; }
    string FileExplanation { get; set; }
    string Content { get; set; }
}
