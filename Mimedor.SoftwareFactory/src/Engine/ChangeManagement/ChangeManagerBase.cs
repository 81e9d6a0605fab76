/*
 * Gathers the file creations, deletions, overwrites and renames raised as events during a
 * generation run, then shows them to the user as diffs and writes the confirmed ones to disk. The
 * event handlers wired up in the constructor turn each event into a Change and register it under a
 * normalized path key. BuildUserPrompt drops changes that match the file already on disk, writes
 * staged copies through the nested StagedFiles helper and packs the rest, with any deviations,
 * into a prompt message. GetConfirmationsFromUser, which subclasses supply, turns that prompt into
 * confirmations, and CommitChanges applies the confirmed changes. TrackStatistics must be called
 * before these steps for the shared statistics object to be filled; until then every statistics
 * step is skipped.
 */
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.CrossPlatform.IO;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;
using Mimedor.SoftwareFactory.Helpers;
using Mimedor.SoftwareFactory.SharedMessaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mimedor.SoftwareFactory.Engine.Output;
using System.Security.Cryptography;
using Mimedor.Eventing;
using Mimedor.BralaVo.Agent.Services.Api;
using FileChange = Mimedor.SoftwareFactory.SharedMessaging.FileChange;
using FileDeviation = Mimedor.SoftwareFactory.SharedMessaging.FileDeviation;

namespace Mimedor.SoftwareFactory.Engine.ChangeManagement;

public abstract partial class ChangeManagerBase : IChangeManager, IChanges
{
    /// <summary>
    /// Holds one change per target file, keyed by the path after
    /// EnsureUsesForwardSlashPathSeparator. AddChange, HandleOutputUpdated, FindChange and the
    /// public WriteStagedChange all build the key the same way, so a lookup matches however the
    /// caller wrote the separators.
    /// </summary>
    private readonly IDictionary<string, Change> _changes = new Dictionary<string, Change>();
    /// <summary>
    /// Full path of the folder that mirrors the previous run's template output.
    /// GetPreviousTemplateOutputPath maps output files into it, and BuildUserPrompt hashes the
    /// files there.
    /// </summary>
    private readonly string _previousTemplateOutputFolder;
    /// <summary>
    /// Receives this manager so it can call GetStagedPath and read StagedFilesBasePath when it
    /// writes files.
    /// </summary>
    private readonly StagedFiles _stagedFiles;
    private readonly ISolutionContext _solutionContext;
    private readonly IOutputFileWatcher _outputFileWatcher;
    private readonly IOutputLog _outputLog;
    private readonly string _deviationTempPath;
    private readonly string _outputLocationPath;
    /// <summary>
    /// Stays null until TrackStatistics runs; CommitChanges and BuildUserPrompt check for null and
    /// skip all statistics work without it.
    /// </summary>
    private SoftwareFactoryExecutionStatisticsMessage _statistics;

    protected ChangeManagerBase(ISoftwareFactoryEventDispatcher eventDispatcher, ISolutionContext solutionContext,
        IOutputFileWatcher outputFileWatcher, IOutputLog outputLog)
    {
        // The factory context id is used when set and the application id otherwise; the same id
        // scopes the temporary staged-file and deviation folders below.
        var applicationId = FactoryContext.Instance.ContextId ?? solutionContext.Application.Id;
        _solutionContext = solutionContext;
        _outputFileWatcher = outputFileWatcher;
        _outputLog = outputLog;
        // StagedFiles reads StagedFilesBasePath only when it writes, and that is after the
        // constructor has set the property further down.
        _stagedFiles = new StagedFiles(_outputFileWatcher, this);

        _outputLocationPath = solutionContext.Application.GetOutputLocation();
        _previousTemplateOutputFolder = Path.GetFullPath(solutionContext.Application.GetPreviousOutputFolder());

        TemporaryFilesHelper.Touch(applicationId);
        StagedFilesBasePath = TemporaryFilesHelper.GetForStagedFiles(applicationId);
        _deviationTempPath = TemporaryFilesHelper.GetForDeviations(applicationId);

        // Create, delete, overwrite and rename commands each register a new change.
        // OutputUpdatedEvent edits a change that already exists, so for the same file it must come
        // after one of those commands, or HandleOutputUpdated throws.
        eventDispatcher.Subscribe("Mimedor.SoftwareFactory.CreateFileCommand", HandleCreate);
        eventDispatcher.Subscribe("Mimedor.SoftwareFactory.DeleteFileCommand", HandleDelete);
        eventDispatcher.Subscribe("Mimedor.SoftwareFactory.OverwriteFileCommand", HandleOverwriteFile);
        eventDispatcher.Subscribe("Mimedor.SoftwareFactory.RenameFileCommand", HandleFileRename);
        eventDispatcher.Subscribe("Mimedor.SoftwareFactory.OutputUpdatedEvent", HandleOutputUpdated);

        // Placed after _previousTemplateOutputFolder has been resolved to a full path, because
        // that path is passed in here.
        PreviousOutputHelper.EnsurePreviousTemplateOutputMigrated(_previousTemplateOutputFolder);
    }

    public string StagedFilesBasePath { get; }

    /// <summary>
    /// Creates a fresh statistics object on each call. It then counts as managed only the output
    /// files whose previous path exists, which leaves brand-new files out of the totals.
    /// </summary>
    public void TrackStatistics(IOutputFile[] outputFiles)
    {
        _statistics = new SoftwareFactoryExecutionStatisticsMessage(_solutionContext.Solution.Id,
            _solutionContext.Solution.Name,
            _solutionContext.Application.Id,
            _solutionContext.Application.Name,
            _solutionContext.Application.Modules.Select(x =>
                    new MimedorModuleIdentifier(x.ModuleId, x.Version))
                .ToList());

        foreach (var outputFile in outputFiles)
        {
            if (!outputFile.PreviousFilePathExists())
            {
                continue;
            }
            var previousFilePathContent = outputFile.GetPreviousFilePathContent();
            // If the previous path exists but its content comes back null, the method throws
            // instead of counting the file as empty.
            if (previousFilePathContent == null)
            {
                throw new Exception($"{nameof(previousFilePathContent)} was null for {outputFile.PreviousFilePath}");
            }
            
            _statistics.TotalManagedFiles++;
            // Lines are counted as the pieces produced by splitting on '\n'. For example, "a\nb\n"
            // splits into "a", "b" and "", so it counts as 3 lines and 4 characters.
            _statistics.TotalManagedLines += previousFilePathContent.Split('\n').Length;
            _statistics.TotalManagedCharacters += previousFilePathContent.Length;
        }
    }

    public void CommitChanges(TrackedTask task, ConfirmFileChangesMessage confirmations,
        CommitChangesOptions option)
    {
        // Disables the output file watcher before any change below writes to disk.
        _outputFileWatcher.Disable();

        // Resets the applied counters so that a second commit on the same statistics object counts
        // again from zero.
        if (_statistics != null)
        {
            _statistics.AppliedFiles = 0;
            _statistics.AppliedInsertions = 0;
            _statistics.AppliedDeletions = 0;
            _statistics.AppliedAddedFiles = 0;
            _statistics.AppliedModifiedFiles = 0;
            _statistics.AppliedDeletedFiles = 0;
        }

        // Both sides are turned into full paths before comparison, so a confirmation given as a
        // relative path still matches a change stored under an absolute path. A confirmation whose
        // PerformChange is false is treated the same as no confirmation.
        var filesConfirmed = confirmations.Confirmations
            .Where(x => x.PerformChange)
            .Select(x => Path.GetFullPath(x.FileName))
            .ToHashSet();

        foreach (var change in _changes.Values)
        {
            var shouldApplyChange = filesConfirmed.Contains(Path.GetFullPath(change.FilePath));

            // Runs for every change, confirmed or not, whenever the option is set. A declined
            // change therefore still updates the previous-output mirror, and on the next run its
            // template output would hash equal to that mirror.
            if (option.UpdatePreviousOutput)
            {
                change.UpdatePreviousTemplateOutput();
            }

            if (!shouldApplyChange)
            {
                continue;
            }

            task.StartSubTask($"Performing Change : {change.ChangeType} -> {change.FilePath}", () => { change.PerformChange(); });

            if (_statistics != null)
            {
                _statistics.AppliedFiles += 1;
                _statistics.AppliedInsertions += change.Insertions;
                _statistics.AppliedDeletions += change.Deletions;

                // Overwrites and renames both count as modified files. An unknown change type
                // throws only when statistics are being tracked; otherwise it has already been
                // applied without any check.
                switch (change.ChangeType)
                {
                    case "Create":
                        _statistics.AppliedAddedFiles += 1;
                        break;
                    case "Overwrite":
                    case "Rename":
                        _statistics.AppliedModifiedFiles += 1;
                        break;
                    case "Delete":
                        _statistics.AppliedDeletedFiles += 1;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(change.ChangeType));
                }
            }
        }
    }

    public SoftwareFactoryExecutionStatisticsMessage GetStatistics()
    {
        return _statistics;
    }

    public PromptFileChangesMessage BuildUserPrompt(PublishResult publishResult)
    {
        PromptFileChangesMessage result = new()
        {
            OutputLocationPath = _outputLocationPath,
        };

        // Changes whose result equals the file already on disk are dropped here. They get no
        // staged files, no prompt entry and no detected statistics, although CommitChanges still
        // iterates them from _changes.
        Change[] changes = TaskTracker.StartTask(
            "Determining which files have changed",
            () =>
            {
                return _changes.Values
                    .Where(change => !change.IsSameAsExistingFile())
                    .ToArray();
            });

        TaskTracker.StartTask(
            "Processing changed file diffs",
            task =>
            {
                if (_statistics != null)
                {
                    result.TotalManagedFiles = _statistics.TotalManagedFiles;
                    result.TotalManagedLines = _statistics.TotalManagedLines;
                    result.TotalManagedCharacters = _statistics.TotalManagedCharacters;
                }

                foreach (var change in changes)
                {
                    task.StartSubTask($"Processing change {change.FilePath}", () =>
                    {
                        var path = GetPreviousTemplateOutputPath(change.FilePath);
                        // A change counts as the same as the previous run only when the mirror
                        // file exists, the change has template output, and both hash equal. A
                        // delete, for instance, has null template output, so it is never marked
                        // the same.
                        var filePreviousRunHash = FileSystem.Exists(path)
                            ? HashingHelper.InsecureHash(FileSystem.ReadAllText(path))
                            : null;
                        var isSameAsPreviousRun = filePreviousRunHash is {} &&
                                                  change.TemplateOutput is {} &&
                                                  filePreviousRunHash == HashingHelper.InsecureHash(change.TemplateOutput);

                        // Looks up the ignore entry by the old path when there is one (rename,
                        // overwrite, delete) and by the target path for a create.
                        var isIgnored = _outputLog.TryGetIsIgnored(change.CorrelationId, change.PreviousFilePath ?? change.FilePath, out var isIgnoredNotes);

                        // The stats must be updated first, because WriteStagedChange copies
                        // Insertions and Deletions into the FileChange.
                        change.TryUpdateStats();

                        var fileChange = WriteStagedChange(change, isIgnored, isIgnoredNotes, isSameAsPreviousRun);

                        result.Changes.Add(fileChange);
                    });
                }

                foreach (var deviation in publishResult.Deviations)
                {
                    task.StartSubTask($"Processing deviation {deviation.OutputFile.TargetFilePath}", () =>
                    {
                        var fileDeviation = WriteStagedDeviation(deviation.OutputFile, deviation.Deviation);
                        result.Deviations.Add(fileDeviation);
                    });
                }
            }, changes.Length + publishResult.Deviations.Count());

        if (_statistics != null)
        {
            // The detected figures come from the prompt entries, so unchanged files dropped
            // earlier are not counted. Ignored files are still counted both as detected files and
            // separately as ignored.
            TaskTracker.StartSubTask(
                "Aggregating Statistics",
                () =>
                {
                    _statistics.DetectedFiles = result.Changes.Count;
                    _statistics.DetectedInsertions = result.Changes.Sum(x => x.Insertions);
                    _statistics.DetectedDeletions = result.Changes.Sum(x => x.Deletions);
                    _statistics.DetectedAddedFiles = result.Changes.Count(x => x.IsNewFile());
                    _statistics.DetectedModifiedFiles = result.Changes.Count(x => x.IsFileChange());
                    _statistics.DetectedDeletedFiles = result.Changes.Count(x => x.IsDeletedFile());
                    _statistics.DetectedIgnoredFiles = result.Changes.Count(x => x.IsIgnored);
                });
        }

        return result;
    }

    /// <summary>
    /// Looks up the registered change by the output file's target path and throws when none exists.
    /// The previous-run comparison is not done on this path, so isSameAsPreviousRun is always
    /// false.
    /// </summary>
    public FileChange WriteStagedChange(IOutputFile outputFile, bool isIgnored, string isIgnoredNotes)
    {
        var key = PathHelper.EnsureUsesForwardSlashPathSeparator(outputFile.TargetFilePath, true);
        if (!_changes.TryGetValue(key, out var change))
        {
            throw new Exception($"Could not find change for '{key}'");
        }

        change.TryUpdateStats();

        return WriteStagedChange(change, isIgnored, isIgnoredNotes, false);
    }

    private FileChange WriteStagedChange(Change change, bool isIgnored, string isIgnoredNotes, bool isSameAsPreviousRun)
    {
        // For a create, the first element is the empty placeholder and the second is the staged
        // new content. For an overwrite or rename, the first is the existing previous file and the
        // second is the staged content. For a delete, the first is the existing file and the
        // second is the empty placeholder. The first element becomes diffPathLeft and the second
        // becomes diffPathRight.
        var (stagedFilePath, stagedPreviousFilePath) = _stagedFiles.Add(change);

        return new FileChange(
            id: change.Id,
            correlationId: change.CorrelationId,
            fileName: Path.GetFullPath(change.FilePath),
            relativePath: Path.GetRelativePath(_outputLocationPath, change.FilePath),
            previousRelativePath: change.PreviousFilePath != null ? Path.GetRelativePath(_outputLocationPath, change.PreviousFilePath) : null,
            changeType: change.ChangeType,
            isIgnored: isIgnored,
            isIgnoredNotes: isIgnoredNotes,
            isSameAsPreviousRun: isSameAsPreviousRun,
            insertions: change.Insertions,
            deletions: change.Deletions,
            diffPathLeft: stagedFilePath,
            diffPathRight: stagedPreviousFilePath,
            hasDestructiveChanges: change.HasDestructiveChanges switch
            {
                Mimedor.Engine.HasDestructiveChanges.HasDestructiveChanges => SharedMessaging.HasDestructiveChanges.True,
                Mimedor.Engine.HasDestructiveChanges.NoDestructiveChanges => SharedMessaging.HasDestructiveChanges.False,
                Mimedor.Engine.HasDestructiveChanges.CanNotDetermine => SharedMessaging.HasDestructiveChanges.Inconclusive,
                null => null,
                _ => throw new InvalidOperationException($"Unhandled case: {change.HasDestructiveChanges}")
            });
    }

    /// <summary>
    /// Strips only leading "../" segments and works only on forward slashes, which is why
    /// GetStagedPath normalizes first. For example, "../../src/a.cs" advances i to 6 and returns
    /// "src/a.cs", while "src/../a.cs" is returned unchanged.
    /// </summary>
    private static string RemoveLeadingParentDirectoryTraversals(string relativeFilePath)
    {
        var i = 0;
        while (relativeFilePath.Length >= i + "../".Length && relativeFilePath.Substring(i, "../".Length) == "../")
        {
            i += 3;
        }

        if (i > 0)
        {
            relativeFilePath = relativeFilePath[i..];
        }

        return relativeFilePath;
    }

    /// <summary>
    /// Appends the platform separator unless it is already the last character. An empty string
    /// becomes just the separator, "/a/b" becomes "/a/b/" on Unix, and null throws.
    /// </summary>
    private static string EnsureTrailingSlash(string path)
    {
        if (path == null)
        {
            throw new ArgumentNullException(nameof(path));
        }

        return path.Length == 0 || path[^1] != Path.DirectorySeparatorChar ? $"{path}{Path.DirectorySeparatorChar}" : path;
    }

    /// <summary>
    /// The old path equals the target path, so the staged diff compares the existing file against
    /// an empty one and UpdateFiles deletes that path. Applied to the previous-output mirror, the
    /// delete removes the mirrored copy. A delete always builds a text Change, even when the event
    /// carries binary fields.
    /// </summary>
    private void HandleDelete(SoftwareFactoryEvent @event)
    {
        var fileName = @event.GetValue("FullFileName");
        if (!@event.TryGetValue<Mimedor.Engine.HasDestructiveChanges?>("HasDestructiveChanges", out var hasDestructiveChanges))
        {
            hasDestructiveChanges = null;
        }

        AddChange(new Change(
            correlationId: @event.GetValueOrDefault("CorrelationId"),
            filePath: fileName,
            previousFilePath: fileName,
            content: null,
            templateOutput: null,
            context: null,
            changeType: "Delete",
            hasDestructiveChanges: hasDestructiveChanges,
            updatePreviousMethod: change => ChangePreviousTemplateOutput(change),
            performChangeMethod: change => PerformChange(change)));
    }

    /// <summary>
    /// Replaces the content of a change that is already registered and rewrites its staged copy
    /// with force. Without force, WriteStagedFile would skip the path because it has already been
    /// written once. For binary changes the content comes from the event's binary fields, and
    /// HasDestructiveChanges is left as it was.
    /// </summary>
    private void HandleOutputUpdated(SoftwareFactoryEvent @event)
    {
        var fileName = @event.GetValue("FullFileName");
        var content = @event.GetValue("Content");
        var templateOutput = @event.GetValue("TemplateOutput");
        if (!@event.TryGetValue<Mimedor.Engine.HasDestructiveChanges?>("HasDestructiveChanges", out var hasDestructiveChanges))
        {
            hasDestructiveChanges = null;
        }

        var key = PathHelper.EnsureUsesForwardSlashPathSeparator(fileName, true);
        if (!_changes.TryGetValue(key, out var change))
        {
            throw new Exception($"Could not find change for '{key}'");
        }

        if (change is BinaryChange binaryChange)
        {
            var (binaryContent, binaryTemplateOutput) = GetBinaryOutput(@event);
            binaryChange.ChangeContent(binaryContent, binaryTemplateOutput);
            _stagedFiles.WriteStagedFile(change.FilePath, binaryContent, force: true);
        }
        else
        {
            change.ChangeContent(content, templateOutput);
            change.HasDestructiveChanges = hasDestructiveChanges;
            _stagedFiles.WriteStagedFile(change.FilePath, change.Content, force: true);
        }
    }

    /// <summary>
    /// A create has no previous path, so nothing gets deleted and the ignore lookup falls back to
    /// the target path. It is always marked as having no destructive changes, and a missing context
    /// becomes "Unavailable".
    /// </summary>
    private void HandleCreate(SoftwareFactoryEvent @event)
    {
        var correlationId = @event.GetValueOrDefault("CorrelationId");
        var content = @event.GetValue("Content");
        var templateOutput = @event.GetValue("TemplateOutput");
        var (binaryContent, binaryTemplateOutput) = GetBinaryOutput(@event);
        var context = @event.TryGetValue("Context") ?? "Unavailable";
        var fileName = @event.GetValue("FullFileName");
        var change = CreateChange(correlationId: correlationId,
            filePath: fileName,
            previousFilePath: null,
            content: content,
            templateOutput: templateOutput,
            binaryContent: binaryContent,
            binaryTemplateOutput: binaryTemplateOutput,
            context: context,
            changeType: "Create",
            hasDestructiveChanges: Mimedor.Engine.HasDestructiveChanges.NoDestructiveChanges);

        AddChange(change);
    }

    /// <summary>
    /// Applying a rename writes the new path and then removes the previous one; both paths come
    /// from the event.
    /// </summary>
    private void HandleFileRename(SoftwareFactoryEvent @event)
    {
        var correlationId = @event.GetValueOrDefault("CorrelationId");
        var fullFileName = @event.GetValue("FullFileName");
        var previousFileName = @event.GetValue("PreviousFileName");
        var content = @event.GetValue("Content");
        var templateOutput = @event.GetValue("TemplateOutput");
        var (binaryContent, binaryTemplateOutput) = GetBinaryOutput(@event);
        var context = @event.TryGetValue("Context") ?? "Unavailable";
        if (!@event.TryGetValue<Mimedor.Engine.HasDestructiveChanges?>("HasDestructiveChanges", out var hasDestructiveChanges))
        {
            hasDestructiveChanges = null;
        }
        var change = CreateChange(correlationId: correlationId,
            filePath: fullFileName,
            previousFilePath: previousFileName,
            content: content,
            templateOutput: templateOutput,
            binaryContent: binaryContent,
            binaryTemplateOutput: binaryTemplateOutput,
            context: context,
            changeType: "Rename",
            hasDestructiveChanges: hasDestructiveChanges);

        AddChange(change);
    }

    private void HandleOverwriteFile(SoftwareFactoryEvent @event)
    {
        var correlationId = @event.GetValueOrDefault("CorrelationId");
        var fullFileName = @event.GetValue("FullFileName");
        var content = @event.GetValue("Content");
        // Here TemplateOutput is read with TryGetValue, whereas the create and rename handlers
        // read it with GetValue.
        var templateOutput = @event.TryGetValue("TemplateOutput");
        var (binaryContent, binaryTemplateOutput) = GetBinaryOutput(@event);
        var context = @event.TryGetValue("Context") ?? "Unavailable";
        if (!@event.TryGetValue<Mimedor.Engine.HasDestructiveChanges?>("HasDestructiveChanges", out var hasDestructiveChanges))
        {
            hasDestructiveChanges = null;
        }
        var change = CreateChange(correlationId: correlationId,
            filePath: fullFileName,
            previousFilePath: fullFileName,
            content: content,
            templateOutput: templateOutput,
            binaryContent: binaryContent,
            binaryTemplateOutput: binaryTemplateOutput,
            context: context,
            changeType: "Overwrite",
            hasDestructiveChanges: hasDestructiveChanges);

        AddChange(change);
    }

    /// <summary>
    /// Only V2 events are checked for binary fields. Any other event returns (null, null), which
    /// makes CreateChange build a text Change.
    /// </summary>
    private static (byte[] BinaryContent, byte[] BinaryTemplateOutput) GetBinaryOutput(SoftwareFactoryEvent @event)
    {
        byte[] binaryContent = null;
        byte[] binaryTemplateOutput = null;
        if (@event is SoftwareFactoryEventV2 eventV2)
        {
            eventV2.TryGetValue("BinaryContent", out binaryContent);
            eventV2.TryGetValue("BinaryTemplateOutput", out binaryTemplateOutput);
        }
        return (binaryContent, binaryTemplateOutput);
    }

    /// <summary>
    /// The change is binary exactly when binaryContent is non-null; binaryTemplateOutput may still
    /// be null in that case.
    /// </summary>
    private Change CreateChange(string correlationId, string filePath, string previousFilePath, string content, string templateOutput, byte[] binaryContent, byte[] binaryTemplateOutput, string context, string changeType,
        Mimedor.Engine.HasDestructiveChanges? hasDestructiveChanges)
    {
        if (binaryContent != null)
        {
            return new BinaryChange(
                correlationId: correlationId,
                filePath: filePath,
                previousFilePath: previousFilePath,
                binaryContent: binaryContent,
                binaryTemplateOutput: binaryTemplateOutput,
                context: context,
                changeType: changeType,
                hasDestructiveChanges: hasDestructiveChanges,
                updatePreviousMethod: change => ChangePreviousTemplateOutput(change),
                performChangeMethod: PerformChange);
        }
        return new Change(
            correlationId: correlationId,
            filePath: filePath,
            previousFilePath: previousFilePath,
            content: content,
            templateOutput: templateOutput,
            context: context,
            changeType: changeType,
            hasDestructiveChanges: hasDestructiveChanges,
            updatePreviousMethod: change => ChangePreviousTemplateOutput(change),
            performChangeMethod: PerformChange);
    }

    /// <summary>
    /// Runs the same create, rename, overwrite or delete logic against the previous-output mirror,
    /// using template output instead of content. For a create, the mapped previous path is null, so
    /// nothing is deleted.
    /// </summary>
    private void ChangePreviousTemplateOutput(Change change)
    {
        UpdateFiles(change, usePreviousTemplateOutput: true, currentPath: GetPreviousTemplateOutputPath(change.FilePath), previousPath: GetPreviousTemplateOutputPath(change.PreviousFilePath));
    }

    private static void PerformChange(Change change)
    {
        UpdateFiles(change, usePreviousTemplateOutput: false, currentPath: change.FilePath, previousPath: change.PreviousFilePath);
    }

    /// <summary>
    /// Create and overwrite write the current path, rename writes it and then deletes the previous
    /// path, and delete only removes the previous path. Any other type throws before anything
    /// touches the disk.
    /// </summary>
    private static void UpdateFiles(Change change, bool usePreviousTemplateOutput, string currentPath, string previousPath)
    {
        bool shouldEnsureFile;
        bool shouldDeleteOld;

        switch (change.ChangeType)
        {
            case "Create":
                (shouldEnsureFile, shouldDeleteOld) = (true, false);
                break;
            case "Rename":
                (shouldEnsureFile, shouldDeleteOld) = (true, true);
                break;
            case "Overwrite":
                (shouldEnsureFile, shouldDeleteOld) = (true, false);
                break;
            case "Delete":
                (shouldEnsureFile, shouldDeleteOld) = (false, true);
                break;
            default:
                throw new InvalidOperationException($"Unknown change type: {change.ChangeType}");
        }

        if (shouldEnsureFile)
        {
            EnsureDirectoryExists(currentPath);
            if (change is BinaryChange binaryChange)
            {
                var content = usePreviousTemplateOutput
                    ? binaryChange.BinaryTemplateOutput
                    : binaryChange.BinaryContent;
                FileSystem.WriteAllBytes(currentPath, content);
            }
            else
            {
                var content = usePreviousTemplateOutput
                    ? change.TemplateOutput
                    : change.Content;
                FileSystem.WriteAllText(currentPath, content);
            }
        }

        // A create has a null previous path. A failed delete, such as a file that is already gone,
        // is swallowed, so the call still succeeds.
        if (shouldDeleteOld && previousPath != null)
        {
            try
            {
                FileSystem.Delete(previousPath);
            }
            catch
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// Passes a null path through as null, because a create change has no previous file to map into
    /// the mirror.
    /// </summary>
    private string GetPreviousTemplateOutputPath(string outputPath)
    {
        if (outputPath == null)
        {
            return null;
        }

        return PreviousOutputHelper.GetPreviousOutputFileName(_outputLocationPath, outputPath, _previousTemplateOutputFolder);
    }

    /// <summary>
    /// Creates every missing folder on the path to the file; a folder that already exists is left
    /// as it is.
    /// </summary>
    private static void EnsureDirectoryExists(string fileName)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
    }

    /// <summary>
    /// Returns null when no change is registered for the normalized path.
    /// </summary>
    public IChange FindChange(string fileName)
    {
        var key = PathHelper.EnsureUsesForwardSlashPathSeparator(fileName, true);
        return _changes.TryGetValue(key, out var change) ? change : null;
    }

    /// <summary>
    /// Registering two changes for the same normalized path throws. The message names the context
    /// of both changes, using the change type when the new change has no context.
    /// </summary>
    private void AddChange(Change change)
    {
        var key = PathHelper.EnsureUsesForwardSlashPathSeparator(change.FilePath, true);
        if (!_changes.TryAdd(key, change))
        {
            throw new Exception($"A change to file \"{key}\" has already been registered. " +
                                $"Something is misconfigured in your modules [Existing Change Context: {_changes[key].Context} " +
                                $"| New Change Context: {change.Context ?? change.ChangeType}].");
        }
    }

    /// <summary>
    /// Maps a target file to a path under StagedFilesBasePath, relative to the folder of the
    /// solution file. With the solution at /w/sln/x.sln, /w/sln/src/a.cs maps to "src/a.cs", and
    /// /w/out/a.cs maps to "../out/a.cs", which is trimmed to "out/a.cs".
    /// </summary>
    public string GetStagedPath(string targetFilePath)
    {
        var rootPath = EnsureTrailingSlash(Path.GetDirectoryName(FactoryContext.Instance.SFSolutionFileAbsolutePath));

        targetFilePath = PathHelper.EnsureUsesForwardSlashPathSeparator(targetFilePath, true);
        var relativeFilePath = PathHelper.EnsureUsesForwardSlashPathSeparator(Path.GetRelativePath(rootPath, targetFilePath), true);

        relativeFilePath = RemoveLeadingParentDirectoryTraversals(relativeFilePath);

        return Path.GetFullPath(Path.Combine(StagedFilesBasePath, relativeFilePath));
    }

    /// <summary>
    /// Writes the staged copies used for diffs. It keeps one shared empty placeholder file per
    /// extension and remembers every staged path it has written, so a path is written once unless a
    /// write is forced.
    /// </summary>
    private class StagedFiles
    {
        private readonly IOutputFileWatcher _outputFileWatcher;
        private readonly IChangeManager _changeManager;
        private readonly Dictionary<string, string> _emptyFilesByType = new();
        private readonly HashSet<string> _writtenStagedFiles = new();

        public StagedFiles(IOutputFileWatcher outputFileWatcher, IChangeManager changeManager)
        {
            _outputFileWatcher = outputFileWatcher;
            _changeManager = changeManager;
        }

        public (string, string) Add(Change change)
        {
            // A file with no extension gets an empty extension, so its placeholder is simply named
            // "empty".
            var ext = Path.GetExtension(change.FilePath) ?? string.Empty;

            // Placeholders are made only for creates and deletes, as the blank side of their diff.
            // The first change with a given extension decides whether the placeholder is written
            // as bytes or text; either way the file is empty.
            if (change.ChangeType is "Create" or "Delete" && !_emptyFilesByType.ContainsKey(ext))
            {
                var stagedEmptyFile = Path.Combine(_changeManager.StagedFilesBasePath, $"empty{ext}");
                ChangeManagerBase.EnsureDirectoryExists(stagedEmptyFile);

                if (change is BinaryChange)
                {
                    FileSystem.WriteAllBytes(stagedEmptyFile, Array.Empty<byte>());
                }
                else
                {
                    FileSystem.WriteAllText(stagedEmptyFile, string.Empty);
                }

                _emptyFilesByType.Add(ext, stagedEmptyFile);
            }

            // A delete writes no staged copy; its diff uses the existing file and the placeholder.
            if (change.ChangeType == "Delete")
            {
                return (Path.GetFullPath(change.PreviousFilePath), _emptyFilesByType[ext]);
            }

            var stagedPath = change.ChangeType == "Create"
                ? _emptyFilesByType[ext]
                : Path.GetFullPath(change.PreviousFilePath);

            var stagedFilePath = WriteStagedFile(
                change.FilePath,
                change is BinaryChange binaryChange
                    ? binaryChange.BinaryContent
                    : change.Content);
            return (stagedPath, stagedFilePath);
        }

        public string WriteStagedFile(string targetFilePath, object content, bool force = false)
        {
            var stagedFilePath = _changeManager.GetStagedPath(targetFilePath);
            // HashSet.Add returns false for a path already written, so only force rewrites it, as
            // HandleOutputUpdated needs.
            if (_writtenStagedFiles.Add(stagedFilePath) || force)
            {
                ChangeManagerBase.EnsureDirectoryExists(stagedFilePath);

                // Disable the staged file watcher as change/existence is not important, we will be
                // cleaning this folder out on next execution of the Software Factory, except for
                // these staged files that are used to show a diff to Software Factory users, refer
                // to the previous usages of _stagedFiles.WriteStagedFile above.
                _outputFileWatcher.DisableFileWatcher(stagedFilePath);

                switch (content)
                {
                    case string stringContent:
                        FileSystem.WriteAllText(stagedFilePath, stringContent);
                        break;
                    case byte[] byteContent:
                        FileSystem.WriteAllBytes(stagedFilePath, byteContent);
                        break;
                    default:
                        // Content that is null or neither a string nor a byte array throws after
                        // the watcher was disabled, so the watcher is not turned back on for that
                        // path.
                        throw new ArgumentOutOfRangeException(nameof(content), $"Unknown type: {content?.GetType()}");
                }

                _outputFileWatcher.ReenableFileWatcher(stagedFilePath);
            }

            return stagedFilePath;
        }
    }

    /// <summary>
    /// Subclasses decide how the prompt reaches the user; the confirmations they return are what
    /// CommitChanges matches against the registered changes.
    /// </summary>
    public abstract ConfirmFileChangesMessage GetConfirmationsFromUser(PromptFileChangesMessage userPrompt);
}
