/*
 * Immutable byte-progress report passed to download progress callbacks.
 */
namespace Mimedor.BralaVo.Packaging.Application.Contracts;

public class ProgressAmount
{
    /// <summary>
    /// Arguments come done first, then total; neither is checked.
    /// </summary>
    public ProgressAmount(long doneBytes, long totalBytes)
    {
        TotalBytes = totalBytes;
        DoneBytes = doneBytes;
    }

    public long DoneBytes { get; }
    public long TotalBytes { get; }
}
