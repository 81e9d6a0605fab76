using System.Collections.Generic;

namespace Mimedor.Templates;

/// <summary>
/// Where a template's file goes and how it is written.
/// </summary>
public interface IFileMetadata
{
    string CodeGenType { get; }
    /// <summary>
    /// Without the dot; blank for a file with no extension.
    /// </summary>
    string FileExtension { get; }
    OverwriteBehaviour OverwriteBehaviour { get; }
    string FileName { get; set; }
    /// <summary>
    /// The folder relative to the root location (the output target's location).
    /// </summary>
    string LocationInProject { get; set; }
    string GetFullLocationPath();
    string GetRelativeFilePath();
    IDictionary<string, string> CustomMetadata { get; }
}
