namespace Mimedor.Engine;

/// <summary>
/// The file changes staged in the current run.
/// </summary>
public interface IChanges
{
    /// <summary>
    /// The change staged for the file, or null.
    /// </summary>
    IChange FindChange(string fileName);
}
