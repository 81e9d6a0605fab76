using System;
using System.Collections.Generic;

namespace Mimedor.Engine;

/// <summary>
/// A file a template produced in this run, which factory extensions may change before it is
/// staged.
/// </summary>
public interface IOutputFile : IReadOnlyOutputFile
{
    event OutputFileUpdatedEventHandler OnPreviousFileUpdated;
    event OutputFileUpdatedEventHandler OnContentUpdated;

    [Obsolete("Obsolete. This will be removed in Mimedor Architect version 4.0.0, please see the XML documentation comments for additional information.")]
    string ExistingFilePath { get; }
    [Obsolete("Obsolete. This will be removed in Mimedor Architect version 4.0.0, please see the XML documentation comments for additional information.")]
    string GetExistingFileContent();
    [Obsolete("Obsolete. This will be removed in Mimedor Architect version 4.0.0, please see the XML documentation comments for additional information.")]
    bool TargetFileExists();

    void ChangeContent(string content);
    void ChangeCacheInvalidationHash(string hash);
    /// <summary>
    /// Adds to the deviations recorded so far.
    /// </summary>
    void ApplyDeviations(IReadOnlyCollection<string> deviations);
    void UpdateFormattedTemplateOutput(string content);
    void UpdateTemplateVersion(string version);
    /// <summary>
    /// Returns the content to the template output and rereads the previous file.
    /// </summary>
    void Reset();
    void SetHasDestructiveChanges(HasDestructiveChanges? value);
    void ApplyLineEndings(string lineEndings);
}
