using System.Collections.Generic;

namespace Mimedor.Templates;

/// <summary>
/// A configurable template's defaults for its file, which the application's configuration may
/// override.
/// </summary>
public interface ITemplateFileConfig
{
    string FileName { get; }
    string LocationInProject { get; }
    OverwriteBehaviour OverwriteBehaviour { get; }
    string CodeGenType { get; }
    string FileExtension { get; }
    IDictionary<string, string> CustomMetadata { get; }
}
