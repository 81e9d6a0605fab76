namespace Mimedor.Engine;

/// <summary>
/// Raised by an output file when its content or previous content changes.
/// </summary>
public delegate void OutputFileUpdatedEventHandler(object sender, OutputFileUpdatedEventArgs args);
