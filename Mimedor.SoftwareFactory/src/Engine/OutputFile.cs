/*
 * Holds one generated text file as it moves through a Software Factory run. The constructor
 * renders the template once and uses that text as TemplateOutput, FormattedTemplateOutput and the
 * starting Content; later steps change Content, line endings, deviations and destructive-change
 * flags. Questions about the disk are answered lazily and cached in the nullable fields: whether
 * the target or previous file exists, what the previous file contains, and what the template
 * emitted last time. Each file is therefore read at most once, until Reset or
 * UpdatePreviousFilePathContent replaces the cache. ChangeContent and
 * UpdatePreviousFilePathContent publish an OutputUpdatedEvent through the injected dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mimedor.Engine;
using Mimedor.Eventing;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.SoftwareFactory.Templates;
using Mimedor.Templates;
using Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory.Engine;

public class OutputFile : IOutputFile
{
    private readonly ISoftwareFactoryEventDispatcher _eventDispatcher;
    private readonly string _previousTemplateOutputPath;
    /// <summary>
    /// Null means no deviations were applied; ApplyDeviations creates the list on first use and
    /// then only appends, keeping duplicates.
    /// </summary>
    private List<string>? _deviations;
    private string? _deviationsHash;
    private string? _previousFilePathContent;
    private string? _previousTemplateOutput;
    /// <summary>
    /// These nullable flags cache existence checks: null means not yet checked, so the first call
    /// of the matching method hits the file system and later calls reuse the answer.
    /// </summary>
    private bool? _previousFilePathExists;
    private bool? _previousTemplateOutputPathExists;
    private bool? _targetFilePathExists;

    public event OutputFileUpdatedEventHandler? OnPreviousFileUpdated;
    public event OutputFileUpdatedEventHandler? OnContentUpdated;

    public OutputFile(
        IOutputTarget project,
        ITemplateOutput templateOutput,
        IOutputLogFile? existingFileInfo,
        ISoftwareFactoryEventDispatcher eventDispatcher,
        ISolutionContext solutionContext)
    {
        var generatedTemplateOutput = templateOutput.GenerateOutput();
        TargetFilePath = Path.GetFullPath(templateOutput.FileMetadata.GetFullLocationPathWithFileName());
        // The previous file is the target itself when it already exists on disk; otherwise it is
        // the path recorded in the existing file log, which may differ from the target, and with
        // no log entry it falls back to the target path.
        PreviousFilePath = FileSystem.Exists(TargetFilePath)
            ? TargetFilePath
            : existingFileInfo != null
                ? existingFileInfo.FullPath
                : TargetFilePath;
        Template = templateOutput.Template;
        FileMetadata = templateOutput.FileMetadata;
        FormattedTemplateOutput = generatedTemplateOutput;
        TemplateOutput = generatedTemplateOutput;
        TemplateVersion = existingFileInfo?.TemplateVersion;
        // Hashed once from the freshly generated text; later assignments to TemplateOutput,
        // including those made by ApplyLineEndings, leave this hash unchanged.
        TemplateOutputHash = HashingHelper.InsecureHash(TemplateOutput);
        Content = TemplateOutput;
        
        OutputTarget = project;
        // A missing CorrelationId is only logged; construction continues and CorrelationId stays
        // null.
        if (templateOutput.CorrelationId is null)
        {
            Log.Warning($"{templateOutput.Template.GetType()} has a null CorrelationId. Try updating the module or have the module author(s) create an update for the module to resolve this issue.");
        }

        CorrelationId = templateOutput.CorrelationId;
        ExistingFileInfo = existingFileInfo;
        _eventDispatcher = eventDispatcher;
        // Derived from PreviousFilePath, so it follows the same fallback chosen above.
        _previousTemplateOutputPath = PreviousOutputHelper.GetPreviousOutputFileName(
            solutionContext.Application.GetOutputLocation(),
            PreviousFilePath,
            solutionContext.Application.GetPreviousOutputFolder());
    }

    public int ContentLength => Content.Length;

    public string Content { get; private set; }

    public IOutputTarget OutputTarget { get; }

    public IFileMetadata FileMetadata { get; }

    public ITemplate Template { get; }

    public string FormattedTemplateOutput { get; set; }

    public string TemplateOutput { get; set; }

    public string? TemplateVersion { get; set; }

    public string TemplateOutputHash { get; }

    public string? CorrelationId { get; }

    public string? CacheInvalidationHash { get; private set; }

    public IReadOnlyCollection<string>? Deviations => _deviations;
    /// <summary>
    /// Computed on first read from the deviations concatenated with no separator, then kept in
    /// _deviationsHash; null while no deviations have been applied.
    /// </summary>
    public string? DeviationsHash => Deviations == null ? null : _deviationsHash ??= HashingHelper.SecureHash(string.Concat(Deviations), "\n");
    public HasDestructiveChanges? HasDestructiveChanges { get; private set; }

    public void ChangeContent(string content)
    {
        // Uses ordinal string equality, so setting the same text again raises no event.
        if (content == Content)
        {
            return;
        }

        Content = content;
        PublishContentUpdatedEvent();
    }

    public void ChangeCacheInvalidationHash(string hash)
    {
        CacheInvalidationHash = hash;
    }

    [Obsolete(
        "Obsolete. This will be removed in Mimedor Architect version 4.0.0, please see the XML documentation comments for additional information.")]
    string IOutputFile.ExistingFilePath => PreviousFilePath;

    public string TargetFilePath { get; }

    public string PreviousFilePath { get; }

    public IFileLog? ExistingFileInfo { get; }

    [Obsolete(
        "Obsolete. This will be removed in Mimedor Architect version 4.0.0, please see the XML documentation comments for additional information.")]
    string? IOutputFile.GetExistingFileContent() => GetPreviousFilePathContent();

    [Obsolete(
        "Obsolete. This will be removed in Mimedor Architect version 4.0.0, please see the XML documentation comments for additional information.")]
    bool IOutputFile.TargetFileExists() => TargetFilePathExists();

    public bool TargetFilePathExists()
    {
        // Checked once and kept for the life of the instance, because Reset does not clear this
        // flag.
        return _targetFilePathExists ?? (
            _targetFilePathExists = FileSystem.Exists(TargetFilePath)).Value;
    }

    public bool PreviousFilePathExists()
    {
        return _previousFilePathExists ?? (
            _previousFilePathExists = FileSystem.Exists(PreviousFilePath)).Value;
    }

    public bool PreviousTemplateOutputPathExists()
    {
        return _previousTemplateOutputPathExists ?? (
            _previousTemplateOutputPathExists = FileSystem.Exists(_previousTemplateOutputPath)).Value;
    }

    public string? GetPreviousFilePathContent()
    {
        // Only a non-null cache counts as loaded, so after UpdatePreviousFilePathContent(null) the
        // next call reads the file from disk again if the cached existence flag allows it.
        if (_previousFilePathContent != null)
        {
            return _previousFilePathContent;
        }

        // A missing previous file yields null and nothing is cached, but the cached false flag
        // keeps later calls from touching the disk.
        if (!PreviousFilePathExists())
        {
            return null;
        }

        return _previousFilePathContent ??= FileSystem.ReadAllText(PreviousFilePath);
    }

    public string? GetPreviousTemplateOutput()
    {
        if (_previousTemplateOutput != null)
        {
            return _previousTemplateOutput;
        }

        // Same lazy pattern as GetPreviousFilePathContent, applied to the previous run's template
        // output stored at _previousTemplateOutputPath.
        if (!PreviousTemplateOutputPathExists())
        {
            return null;
        }

        return _previousTemplateOutput ??= FileSystem.ReadAllText(_previousTemplateOutputPath);
    }

    public void UpdatePreviousFilePathContent(string? content)
    {
        // Replaces what later callers see as the previous file's content without writing to disk.
        // OnPreviousFileUpdated listeners are told first, then the content-updated event is
        // published even though Content itself is unchanged.
        _previousFilePathContent = content;
        OnPreviousFileUpdated?.Invoke(this, new OutputFileUpdatedEventArgs(this));
        PublishContentUpdatedEvent();
    }

    public void ApplyDeviations(IReadOnlyCollection<string> deviations)
    {
        _deviations ??= new List<string>();
        _deviations.AddRange(deviations);
    }

    public void UpdateFormattedTemplateOutput(string? content)
    {
        FormattedTemplateOutput = content;
    }

    public void UpdateTemplateVersion(string? version)
    {
        TemplateVersion = version;
    }

    public void Reset()
    {
        // Returns the file to its freshly generated state: Content goes back to TemplateOutput and
        // deviations are dropped. The previous-file existence and content caches are then cleared
        // and reloaded from disk. Only OnPreviousFileUpdated fires; no content-updated event is
        // published.
        Content = TemplateOutput;
        _deviations = null;
        _deviationsHash = null;
        _previousFilePathExists = default;
        _previousFilePathContent = default;
        GetPreviousFilePathContent();
        OnPreviousFileUpdated?.Invoke(this, new OutputFileUpdatedEventArgs(this));
    }

    public void SetHasDestructiveChanges(HasDestructiveChanges? value)
    {
        HasDestructiveChanges = value;
    }

    public override string ToString() => TargetFilePath;

    public void ApplyLineEndings(string lineEndings)
    {
        // ReplaceLineEndings rewrites every newline sequence .NET recognizes to the given string;
        // for example a CRLF b LF c with "\n" becomes a LF b LF c. No event is raised for the
        // resulting Content change.
        FormattedTemplateOutput = FormattedTemplateOutput.ReplaceLineEndings(lineEndings);
        TemplateOutput = TemplateOutput.ReplaceLineEndings(lineEndings);
        Content = Content.ReplaceLineEndings(lineEndings);
    }

    private void PublishContentUpdatedEvent()
    {
        // Carries the target path, current Content, original TemplateOutput and destructive-change
        // flag; the binary fields are null because this object holds text.
        var eventData = new SoftwareFactoryEventV2(
            eventIdentifier: "Mimedor.SoftwareFactory.OutputUpdatedEvent",
            eventData: new Dictionary<string, object?>
            {
                ["FullFileName"] = TargetFilePath,
                ["Content"] = Content,
                ["TemplateOutput"] = TemplateOutput,
                ["BinaryContent"] = null,
                ["BinaryTemplateOutput"] = null,
                ["HasDestructiveChanges"] = HasDestructiveChanges
            }!);

        _eventDispatcher.Publish(eventData);
    }
}
