using System.Collections.Generic;
using Mimedor.Templates;

namespace Mimedor.Engine;

/// <summary>
/// A file a template produced in this run, read-only view: the generated output beside the file
/// as it is on disk (the "previous" file).
/// </summary>
public interface IReadOnlyOutputFile
{
    int ContentLength { get; }
    /// <summary>
    /// What will be written: the template output after transformers and deviations.
    /// </summary>
    string Content { get; }
    IOutputTarget OutputTarget { get; }
    IFileMetadata FileMetadata { get; }
    ITemplate Template { get; }
    string FormattedTemplateOutput { get; }
    string TemplateOutput { get; }
    string TemplateVersion { get; }
    string TemplateOutputHash { get; }
    string CorrelationId { get; }
    string CacheInvalidationHash { get; }
    IReadOnlyCollection<string> Deviations { get; }
    string DeviationsHash { get; }
    HasDestructiveChanges? HasDestructiveChanges { get; }
    string TargetFilePath { get; }
    /// <summary>
    /// The target when it exists, else where the output log last recorded the file.
    /// </summary>
    string PreviousFilePath { get; }
    IFileLog ExistingFileInfo { get; }
    bool TargetFilePathExists();
    bool PreviousFilePathExists();
    string GetPreviousFilePathContent();
    string GetPreviousTemplateOutput();
}
