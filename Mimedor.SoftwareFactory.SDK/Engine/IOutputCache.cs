namespace Mimedor.Engine;

/// <summary>
/// Tells whether an output file is unchanged since the previous run, so work on it can be skipped.
/// </summary>
public interface IOutputCache
{
    bool IsSameAsFromPreviousExecution(IOutputFile outputFile, string cacheInvalidationDataHash, string moduleId);
    void InvalidateModule(string moduleId);
}
