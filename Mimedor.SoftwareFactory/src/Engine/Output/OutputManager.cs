/*
 * Decides, for each generated output file, whether it may be created, renamed, overwritten or left
 * alone, and announces each decision as an event through the dispatcher instead of writing to disk
 * itself. Publish walks the same per-file status list in several passes in a fixed order: emit
 * file commands and add project items, pre-process, transform, post-process, apply line endings,
 * set up watchers (CLI only), remove files no longer generated, then format template output for
 * deviation comparison. The file watcher callbacks rerun transformers, stage the change through
 * the change manager and send a message to the host. FileOutputBehaviour turns an
 * OverwriteBehaviour value into the permissions that drive these decisions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.Eventing;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.Persistence;
using Mimedor.Plugins;
using Mimedor.Plugins.FactoryExtensions;
using Mimedor.SoftwareFactory;
using Mimedor.SoftwareFactory.Engine.ChangeManagement;
using Mimedor.SoftwareFactory.Helpers;
using Mimedor.SoftwareFactory.LineEndingDetection;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.Templates;
using Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory.Engine.Output;

internal class OutputManager : IOutputManager, IDisposable
{
    private readonly ISoftwareFactoryEventDispatcher _eventDispatcher;
    /// <summary>
    /// Directory of the application file, always ending in a directory separator; Publish joins it
    /// with the application's output location to choose the folder to watch.
    /// </summary>
    private readonly string _applicationDirectory;
    private readonly IOutputFileWatcher _outputFileWatcher;
    private readonly IChangeManager _changeManager;
    private readonly ISolutionContext _solutionContext;

    public OutputManager(
        ISoftwareFactoryEventDispatcher eventDispatcher,
        IOutputFileWatcher outputFileWatcher,
        IChangeManager changeManager,
        ISolutionContext solutionContext)
    {
        _eventDispatcher = eventDispatcher;
        _outputFileWatcher = outputFileWatcher;
        _changeManager = changeManager;
        _solutionContext = solutionContext;
        // Example: an application file at "/repo/app/app.sf" gives "/repo/app/".
        _applicationDirectory = EnsureTrailingSlash(Path.GetDirectoryName(FactoryContext.Instance.SFApplicationFileAbsolutePath));
    }

    /// <summary>
    /// Returns the output files that have deviations, or a prior deviation record, each paired with
    /// its previous deviation record, which may be null.
    /// </summary>
    public PublishResult Publish(TrackedTask task, IApplicationConfig application, IOutputFile[] outputFiles, ITransformOutput[] outputTransformers, IOutputLog outputLog)
    {
        // Each file's decision is recorded once here, so every later pass sees the same updateable
        // and ignored flags, in input order.
        var statusList = new List<(IOutputFile file, bool isUpdateable, bool isIgnored, string ignoredReason)>(outputFiles.Length);

        foreach (var outputFile in outputFiles)
        {
            // The entry goes into the log before the ignored check, so this run's files are known
            // to the log when it later works out which files are no longer generated.
            outputLog?.AddEntry(outputFile);

            // Emits the create, rename or overwrite command immediately with the untransformed
            // content; changes made by later transforms reach listeners through OnContentUpdated
            // instead.
            PublishOutput(outputFile, outputLog, out var isUpdateable);
            var ignoredReason = default(string);
            // With no output log, isIgnored is false and ignoredReason stays null.
            var isIgnored = outputLog?.TryGetIsIgnored(outputFile.CorrelationId, outputFile.PreviousFilePath, out ignoredReason) ?? default;
            statusList.Add((outputFile, isUpdateable, isIgnored, ignoredReason));

            if (outputFile.OutputTarget is not null)
            {
                // Need to add to OutputTarget before applying transformations
                // as these transformations could query the project-system for
                // "does-this-exist":
                NotifyFileAdded(outputFile);
            }
        }

        // Only updateable files get the content-updated handler and pre-processing; the others
        // keep whatever is already on disk.
        foreach (var (outputFile, isUpdateable, _, _) in statusList)
        {
            if (!isUpdateable)
            {
                continue;
            }

            outputFile.OnContentUpdated += (_, args) =>
            {
                // Null for text output, so the binary keys in the event carry null.
                var binaryOutputFile = args.OutputFile as OutputBinaryFile;

                var eventDispatcherEvent = new SoftwareFactoryEventV2("Mimedor.SoftwareFactory.OutputUpdatedEvent", new Dictionary<string, object>
                {
                    ["FullFileName"] = args.OutputFile.TargetFilePath,
                    ["Content"] = args.OutputFile.Content,
                    ["TemplateOutput"] = args.OutputFile.TemplateOutput,
                    ["BinaryContent"] = binaryOutputFile?.BinaryContent,
                    ["BinaryTemplateOutput"] = binaryOutputFile?.BinaryTemplateOutput,
                    ["HasDestructiveChanges"] = args.OutputFile.HasDestructiveChanges
                });
                _eventDispatcher.Publish(eventDispatcherEvent);
            };

            foreach (var transformer in outputTransformers)
            {
                transformer.PreProcess(outputFile);
            }
        }

        // Loaded once and reused by the prepare pass and by the final deviation selection.
        var previousDeviationsLog = DeviationsLogPersistable.TryLoad(application.FilePath);
        var previousDeviationsByCorrelationId = previousDeviationsLog.GetFilesByCorrelationId();

        foreach (var (outputFile, isUpdateable, isIgnored, _) in statusList)
        {
            // A subtask is started for every file, including non-updateable ones, so task progress
            // lists each file; the body simply returns for those.
            task.StartSubTask("Preparing output: " + outputFile.TargetFilePath, () =>
            {
                if (!isUpdateable)
                {
                    return;
                }

                // Without a CorrelationId no previous deviation is looked up, so PrepareOutput
                // cannot force transforms on a hash mismatch.
                FileDeviationPersistable previousDeviation = null;
                if (outputFile.CorrelationId is not null)
                {
                    previousDeviation = previousDeviationsByCorrelationId.GetValueOrDefault(outputFile.CorrelationId);
                }
                else
                {
                    Log.Debug($"Deviation tracking not available for {Path.GetFullPath(outputFile.TargetFilePath)} from template {outputFile.Template.GetType()} as it does not have a CorrelationId");
                }

                PrepareOutput(outputFile, previousDeviation, isIgnored, outputTransformers);
            });
        }

        foreach (var (outputFile, isUpdateable, isIgnored, _) in statusList)
        {
            // Ignored files are reported as skipped rather than run, so they get no
            // post-processing even when updateable.
            if (isIgnored)
            {
                task.SkipTask("Post processing " + outputFile.TargetFilePath);
                continue;
            }

            task.StartSubTask("Post processing " + outputFile.TargetFilePath, () =>
            {
                if (!isUpdateable)
                {
                    return;
                }
 
                foreach (var transformer in outputTransformers)
                {
                    transformer.PostProcess(outputFile);
                }
            });
        }

        // Line endings are resolved only for updateable files, against the application's output
        // location.
        var updateableOutputFiles = statusList.Where(x => x.isUpdateable).Select(x => x.file).ToArray();
        var lineEndings = task.StartSubTask("Determining line endings", () => LineEndingsHelper.GetLineEndingsByAbsolutePath(updateableOutputFiles, _solutionContext.Application.GetOutputLocation()));
        task.StartSubTask("Applying line endings", () =>
        {
            foreach (var outputFile in updateableOutputFiles)
            {
                // The helper's result is indexed by target path, so every updateable file's
                // TargetFilePath must be a key in it or the indexer throws.
                outputFile.ApplyLineEndings(lineEndings[outputFile.TargetFilePath]);
            }
        });

        foreach (var (watchedFile, isUpdateable, _, _) in statusList)
        {
            // Deviation tracking is a Software Factory CLI specific function, so if not in CLI, skip.
            if (!isUpdateable || !FactoryContext.Instance.IsCli)
            {
                continue;
            }
            
            // Set up file watching to include:
            // - Changes made by change management
            // - Changes made outside of the software factory
            _outputFileWatcher.WatchFile(watchedFile, _changeManager, 
                onTemplateChanged: (outputFile, _) =>
                {
                    // The change is picked up by transforming the file again and then staging the
                    // result.
                    Log.Info("Existing file change detected. Re-running transformations.");
                    RerunTransformers(outputFile, application.FilePath, outputTransformers);
                    SendFileSystemChangedMessage(outputFile, application.FilePath, outputLog);
                },
                onStagedFileChanged: (outputFile, path) =>
                {
                    // Only OutputFile instances have their base content refreshed; other output
                    // types go straight to rerunning transformers.
                    if (outputFile is OutputFile @out)
                    {
                        // Is Staged File
                        // Read file content or reset it so that
                        // we can take in the changes made to this file
                        string stagedContent;
                        try
                        {
                            stagedContent = FileSystem.ReadAllText(path);
                        }
                        catch
                        {
                            stagedContent = default;
                        }

                        if (stagedContent is not null)
                        {
                            @out.UpdatePreviousFilePathContent(FileSystem.ReadAllText(path));
                        }
                        else
                        {
                            @out.Reset();
                        }
                    }

                    Log.Info("Staged file change detected. Re-running transformations.");
                    RerunTransformers(outputFile, application.FilePath, outputTransformers);
                    SendFileSystemChangedMessage(outputFile, application.FilePath, outputLog);
                });
        }

        // Files recorded in the log but not produced in this run; with no log there is nothing to
        // remove.
        foreach (var fileToRemove in outputLog?.GetFilesNoLongerBeingGenerated() ?? [])
        {
            var behaviours = OutputManager.FileOutputBehaviour.Create(fileToRemove.OverwriteBehaviour);
            // Only Always and OverwriteDisabled allow deletion, so OnceOff files stay on disk
            // after their template stops producing them.
            if (!behaviours.CanDelete)
            {
                continue;
            }

            task.StartSubTask($"Removing file: {fileToRemove.FullPath}", () =>
            {
                // The delete command is raised only if the file still exists, but the project
                // removal below is sent whenever a ProjectId is recorded.
                if (FileSystem.Exists(fileToRemove.FullPath))
                {
                    _eventDispatcher.Publish(new SoftwareFactoryEventV2("Mimedor.SoftwareFactory.DeleteFileCommand", new Dictionary<string, object>
                    {
                        ["CorrelationId"] = fileToRemove.CorrelationId,
                        ["FullFileName"] = fileToRemove.FullPath,
                        ["HasDestructiveChanges"] = Mimedor.Engine.HasDestructiveChanges.HasDestructiveChanges
                    }));
                }

                if (fileToRemove.ProjectId is not null)
                {
                    NotifyToRemoveFromProject(fileToRemove.FullPath, fileToRemove.ProjectId);
                }
            });
        }
                
        // A file is selected when it has deviations, or when its Deviations is null and a previous
        // record exists for its CorrelationId; a file with an empty Deviations collection is
        // always excluded, even if a previous record exists.
        var deviationsByOutputFile = outputFiles
            .Where(x => x.Deviations?.Count != 0 && (x.Deviations?.Count > 0 || (x.CorrelationId is not null && previousDeviationsByCorrelationId.ContainsKey(x.CorrelationId))))
            .ToDictionary(outputFile => outputFile, outputFile => previousDeviationsByCorrelationId.GetValueOrDefault(outputFile.CorrelationId));
        
        foreach (var (outputFile, _, _, _) in statusList)
        {
            task.StartSubTask("Formatting template output for deviation comparison " + outputFile.TargetFilePath, () =>
            {
                // Only files chosen for deviation reporting are formatted; the rest get an empty
                // subtask.
                if (!deviationsByOutputFile.ContainsKey(outputFile))
                {
                    return;
                }

                foreach (var transformer in outputTransformers)
                {
                    // Every applicable transformer overwrites the formatted output in turn, so the
                    // last one in the array that can transform the file decides the final value.
                    if (!transformer.CanTransform(outputFile))
                    {
                        continue;
                    }
                    string formattedTemplateOutput = transformer.GetFormattedTemplateOutput(outputFile);
                    outputFile.UpdateFormattedTemplateOutput(formattedTemplateOutput);
                }
            });
        }

        var sfStagedFilesDirectory = _changeManager.StagedFilesBasePath;
        // Folder watching is set up on every call, CLI or not, after the per-file watchers.
        _outputFileWatcher.WatchFolder(Path.Join(_applicationDirectory, application.OutputLocation));
        _outputFileWatcher.WatchFolder(sfStagedFilesDirectory);
        return new PublishResult(deviationsByOutputFile
            .Select(x => (x.Key, x.Value))
            .ToArray());
    }
    
    /// <summary>
    /// Runs, for each transformer that accepts the file, Transform, PostProcess and formatting back
    /// to back, finishing one transformer before starting the next; PreProcess is not repeated
    /// here.
    /// </summary>
    public void RerunTransformers(IOutputFile outputFile, string applicationFilePath, ITransformOutput[] outputTransformers)
    {
        foreach (var transformer in outputTransformers)
        {
            // If can transform we know this output still exists
            if (!transformer.CanTransform(outputFile))
            {
                continue;
            }
            Log.Info("Executing transformation on output with " + TypeHelper.GetDescription(transformer.GetType()) + ".");
            transformer.Transform(outputFile);
            transformer.PostProcess(outputFile);
            string formattedTemplateOutput = transformer.GetFormattedTemplateOutput(outputFile);
            outputFile.UpdateFormattedTemplateOutput(formattedTemplateOutput);
        }
    }

    public void SendFileSystemChangedMessage(IOutputFile outputFile, string applicationFilePath, IOutputLog outputLog)
    {
        // The deviations log is read again on each call because it may have changed since Publish
        // ran; when none exists an empty log is used, so previousDeviation is null.
        var deviationsLog = DeviationsLogPersistable.TryLoad(applicationFilePath) ?? new DeviationsLogPersistable(applicationFilePath);
        var previousDeviation = deviationsLog.GetFilesByCorrelationId().GetValueOrDefault(outputFile.CorrelationId);
        string ignoredReason = null;
        var isIgnoredFile = outputLog?.TryGetIsIgnored(outputFile.CorrelationId, outputFile.PreviousFilePath, out ignoredReason) ?? default;
        // The staged change and the staged deviation are written first, and their results are then
        // sent together to the host.
        var change = _changeManager.WriteStagedChange(outputFile, isIgnoredFile, ignoredReason);
        var deviation = _changeManager.WriteStagedDeviation(outputFile, previousDeviation);
        FactoryContext.Instance.Host.Send(new FileSystemChangeMessage
        {
            Change = change,
            Deviation = deviation
        });
    }

    /// <summary>
    /// Builds a cache key from the applicable transformers, stores its hash on the file, and runs
    /// the transforms unless the output cache shows the file is unchanged since the previous
    /// execution.
    /// </summary>
    private static void PrepareOutput(IOutputFile outputFile, FileDeviationPersistable previousDeviation, bool isIgnored, ITransformOutput[] outputTransformers)
    {
        // Null when the file has no output target, which disables the cache-based skip below.
        var executionContext = outputFile.OutputTarget?.ExecutionContext;

        // Apply transforms:
        var applicableTransformers = new List<ITransformOutput>();
        var cacheInvalidationData = new StringBuilder();

        // For an ignored file no transformer is applicable, so the hash of empty data is stored
        // and nothing is transformed.
        if (isIgnored)
        {
            Log.Debug($"Skip output transformation since file is ignored.");
        }

        foreach (var transformer in outputTransformers)
        {
            if (isIgnored || !transformer.CanTransform(outputFile))
            {
                continue;
            }

            applicableTransformers.Add(transformer);
            cacheInvalidationData.Append($"{transformer.GetType().FullName}:");
            // Pairs are sorted by key so the hash does not depend on enumeration order; a
            // transformer type "X" returning {b=2, a=1} contributes "X:a=1;b=2;" followed by a
            // line break.
            foreach (var (key, value) in transformer.GetCacheInvalidationData(outputFile).OrderBy(x => x.Key))
            {
                cacheInvalidationData.Append(key);
                cacheInvalidationData.Append('=');
                cacheInvalidationData.Append(value);
                cacheInvalidationData.Append(';');
            }
            cacheInvalidationData.AppendLine();
        }

        var cacheInvalidationDataHash = HashingHelper.InsecureHash(cacheInvalidationData.ToString(), "\n");
        outputFile.ChangeCacheInvalidationHash(cacheInvalidationDataHash);

        bool hasDeviationHashMismatch = false;

        // For deviations handling, we force running transformations if the previous deviation hash does not match.
        if (!(previousDeviation is null) && outputFile.PreviousFilePathExists() && 
            outputFile.GetPreviousFileHashForDeviationsLog() != previousDeviation.FileHash)
        {
            hasDeviationHashMismatch = true;
            Log.Info("Force running output transformations due to file hash mismatch in deviation log.");
        }
        
        // The skip requires an execution context, at least one applicable transformer, no hash
        // mismatch, and every transformer's module reporting the same result as the last
        // execution.
        if (executionContext is not null && 0 < applicableTransformers.Count && applicableTransformers.All(transformer =>
                !hasDeviationHashMismatch && executionContext.OutputCache.IsSameAsFromPreviousExecution(outputFile, cacheInvalidationDataHash, executionContext.GetModule(transformer).ModuleId)))
        {
            Log.Info("Skipping all output transformers as the file appears unchanged compared to the previous Software Factory execution.");
            // The file on disk already holds the previous transformed result, so its content is
            // reused instead of transforming again.
            outputFile.ChangeContent(outputFile.GetPreviousFilePathContent());

            return;
        }

        foreach (var transformer in applicableTransformers)
        {
            var description = TypeHelper.GetDescription(transformer.GetType());
            Log.Info($"Transforming output with {description}.");
            transformer.Transform(outputFile);
        }
    }

    /// <summary>
    /// Works through ordered rules: rename when a log entry exists and the target is missing while
    /// the previous path exists, skip if already generated and regeneration is not allowed, create
    /// when the target is missing, otherwise overwrite if permitted.
    /// </summary>
    private void PublishOutput(IOutputFile output, IOutputLog outputLog, out bool isUpdateable)
    {
        IOutputLogFile previousFileEntry = null;
        outputLog?.TryGetPreviousFile(output.CorrelationId, output.PreviousFilePath, out previousFileEntry);

        var outputBehaviour = OutputManager.FileOutputBehaviour.Create(output.FileMetadata.OverwriteBehaviour);

        if (previousFileEntry is not null && !output.TargetFilePathExists() && output.PreviousFilePathExists())
        {
            if (!outputBehaviour.CanRename)
            {
                Log.Debug($"Skipping \"{output.TargetFilePath}\" as template is not configured to allow renaming.");
                isUpdateable = false;
                return;
            }

            // With Always the renamed file takes the new content; with OverwriteDisabled it is
            // renamed but keeps its existing content and is not updateable. OnceOff never reaches
            // this point because it cannot rename.
            isUpdateable = outputBehaviour is
            {
                CanGenerateMoreThanOnce: true,
                CanOverwrite: true,
            };

            // Renaming prior to deciding whether or not we can do a Generate File is important since that
            // differs between each OverwriteBehaviour.
            RenameFileAndOverwrite(output.TargetFilePath, output.PreviousFilePath, output, isUpdateable, output.Template.ToString());
            return;
        }

        // With OnceOff and a log entry the file is skipped even if it has since been deleted from
        // disk.
        if (previousFileEntry is not null
            && !outputBehaviour.CanGenerateMoreThanOnce)
        {
            Log.Debug($"Skipping \"{output.TargetFilePath}\" as template not configured to allow generation to happen more than once and entry in output log file already exists.");
            isUpdateable = false;
            return;
        }

        // A missing target is created whatever CanOverwrite says, provided the earlier rules did
        // not skip it.
        if (!output.TargetFilePathExists())
        {
            CreateFile(output);
            isUpdateable = true;
            return;
        }

        if (!outputBehaviour.CanOverwrite)
        {
            Log.Debug($"Skipping \"{output.TargetFilePath}\" as template not configured to allow overwriting.");
            isUpdateable = false;
            return;
        }

        isUpdateable = true;
        OverwriteFile(output);
    }

    /// <summary>
    /// Maps each OverwriteBehaviour value to four permissions; any value not in the table makes
    /// Create throw ArgumentOutOfRangeException. The instances are static and shared between calls.
    /// </summary>
    private class FileOutputBehaviour
    {
        public static FileOutputBehaviour Create(OverwriteBehaviour overwriteBehaviour)
        {
            if (!Behaviours.TryGetValue(overwriteBehaviour, out var behaviour))
            {
                throw new ArgumentOutOfRangeException(nameof(overwriteBehaviour), overwriteBehaviour, null);
            }

            return behaviour;
        }

        private static readonly Dictionary<OverwriteBehaviour, FileOutputBehaviour> Behaviours = new()
        {
            [OverwriteBehaviour.Always] = new FileOutputBehaviour
            {
                CanOverwrite = true,
                CanRename = true,
                CanDelete = true,
                CanGenerateMoreThanOnce = true
            },
            [OverwriteBehaviour.OnceOff] = new FileOutputBehaviour
            {
            },
            [OverwriteBehaviour.OverwriteDisabled] = new FileOutputBehaviour
            {
                CanRename = true,
                CanDelete = true,
                CanGenerateMoreThanOnce = true
            },
        };

        public bool CanOverwrite { get; private init; }
        public bool CanRename { get; private init; }
        public bool CanDelete { get; private init; }
        public bool CanGenerateMoreThanOnce { get; private init; }
    }

    /// <summary>
    /// Sends an event to remove a file from its output target.
    /// </summary>
    private void NotifyToRemoveFromProject(string absolutePath, string projectId)
    {
        var softwareFactoryEvent = new SoftwareFactoryEventV2("Mimedor.SoftwareFactory.RemoveProjectItemEvent", new Dictionary<string, object>
        {
            ["OutputTargetId"] = projectId,
            ["Path"] = absolutePath,
            ["HasDestructiveChanges"] = Mimedor.Engine.HasDestructiveChanges.HasDestructiveChanges
        });
        _eventDispatcher.Publish(softwareFactoryEvent);
    }

    /// <summary>
    /// Sends an event to add the file to its output target.
    /// </summary>
    private void NotifyFileAdded(IOutputFile output)
    {

        // Needs OutputTarget and its ExecutionContext to be non-null; Publish calls this only when
        // OutputTarget is set.
        var metadata = new Dictionary<string, object>
        {
            ["OutputTargetId"] = output.OutputTarget.Id,
            ["Path"] = output.TargetFilePath,
            ["MimedorGenerated"] = output.OutputTarget.ExecutionContext.GetApplicationConfig().Name,
            ["MimedorGenType"] = output.FileMetadata.CodeGenType,
            ["HasDestructiveChanges"] = output.HasDestructiveChanges
        };

        foreach (var item in output.FileMetadata.CustomMetadata)
        {
            // Custom metadata is added after the built-in keys, and Dictionary.Add throws if a
            // custom key repeats one of them, such as "Path".
            metadata.Add(item.Key, item.Value);
        }

        var softwareFactoryEvent = new SoftwareFactoryEventV2("Mimedor.SoftwareFactory.AddProjectItemEvent", metadata);
        _eventDispatcher.Publish(softwareFactoryEvent);
    }

    private void CreateFile(IOutputFile output)
    {
        var asBinary = output as OutputBinaryFile;
        // Carries both the content to write and the raw template output, so receivers can keep the
        // two apart.
        var softwareFactoryEvent = new SoftwareFactoryEventV2("Mimedor.SoftwareFactory.CreateFileCommand", new Dictionary<string, object>
        {
            ["CorrelationId"] = output.CorrelationId,
            ["FullFileName"] = output.TargetFilePath,
            ["Context"] = output.Template.ToString(),
            ["Content"] = output.Content,
            ["TemplateOutput"] = output.TemplateOutput,
            ["BinaryContent"] = asBinary?.BinaryContent,
            ["BinaryTemplateOutput"] = asBinary?.BinaryTemplateOutput,
            ["HasDestructiveChanges"] = output.HasDestructiveChanges
        });
        _eventDispatcher.Publish(softwareFactoryEvent);
    }

    private void OverwriteFile(IOutputFile output)
    {
        var asBinary = output as OutputBinaryFile;
        var softwareFactoryEvent = new SoftwareFactoryEventV2("Mimedor.SoftwareFactory.OverwriteFileCommand", new Dictionary<string, object>
        {
            ["CorrelationId"] = output.CorrelationId,
            ["FullFileName"] = output.TargetFilePath,
            ["Context"] = output.Template.ToString(),
            ["Content"] = output.Content,
            ["TemplateOutput"] = output.TemplateOutput,
            ["BinaryContent"] = asBinary?.BinaryContent,
            ["BinaryTemplateOutput"] = asBinary?.BinaryTemplateOutput,
            ["HasDestructiveChanges"] = output.HasDestructiveChanges
        });
        _eventDispatcher.Publish(softwareFactoryEvent);
    }

    private void RenameFileAndOverwrite(string filePath, string previousFilePath, IOutputFile output, bool isUpdateable, string context)
    {
        var asBinary = output as OutputBinaryFile;
        // When not updateable, the current content (or binary content) of the previous file is
        // sent instead of the new content, while TemplateOutput is always the newly generated one.
        var softwareFactoryEvent = new SoftwareFactoryEventV2("Mimedor.SoftwareFactory.RenameFileCommand", new Dictionary<string, object>
        {
            ["CorrelationId"] = output.CorrelationId,
            ["FullFileName"] = filePath,
            ["PreviousFileName"] = previousFilePath,
            ["Context"] = context,
            ["Content"] = isUpdateable ? output.Content : output.GetPreviousFilePathContent(),
            ["TemplateOutput"] = output.TemplateOutput,
            ["BinaryContent"] = isUpdateable ? asBinary?.BinaryContent : asBinary?.GetPreviousFilePathBinaryContent(),
            ["BinaryTemplateOutput"] = asBinary?.BinaryTemplateOutput,
            ["HasDestructiveChanges"] = output.HasDestructiveChanges
        });
        _eventDispatcher.Publish(softwareFactoryEvent);
    }

    public static string GetAbsolutePath(string fromDir, string relativePath)
    {
        // A blank relative path yields fromDir normalized; for example, ("/app", "src/a.cs") gives
        // "/app/src/a.cs". A rooted relativePath replaces fromDir, as Path.Combine does.
        return Path.GetFullPath(string.IsNullOrWhiteSpace(relativePath) ? fromDir : Path.Combine(fromDir, relativePath));
    }

    private static string EnsureTrailingSlash(string path)
    {
        // "/a/b" becomes "/a/b/", while "/a/b/" is returned unchanged.
        return path[^1] == Path.DirectorySeparatorChar ? path : path + Path.DirectorySeparatorChar;
    }

    public void Dispose()
    {
        // Only the watcher is disposed, which ends the file and folder watching that Publish set
        // up.
        _outputFileWatcher?.Dispose();
    }
}
