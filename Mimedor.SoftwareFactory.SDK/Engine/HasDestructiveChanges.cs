namespace Mimedor.Engine;

/// <summary>
/// Whether applying an output file's change would remove content from the file on disk.
/// </summary>
public enum HasDestructiveChanges
{
    HasDestructiveChanges,
    NoDestructiveChanges,
    CanNotDetermine
}
