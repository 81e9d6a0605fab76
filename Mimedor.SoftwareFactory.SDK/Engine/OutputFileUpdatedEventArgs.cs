using System;

namespace Mimedor.Engine;

/// <summary>
/// Carries the output file that was updated.
/// </summary>
public class OutputFileUpdatedEventArgs : EventArgs
{
    public OutputFileUpdatedEventArgs(IOutputFile outputFile)
    {
        OutputFile = outputFile;
    }

    public IOutputFile OutputFile { get; }
}
