/*
 * Receives module-task and migration commands from the factory host and answers each one with a
 * completed or failed message that carries the command's TaskId. The constructor indexes the
 * injected migrations by module id and subscribes five handlers. The two task handlers are pushed
 * onto the task pool. The three migration handlers run inline and are serialized by one static
 * lock shared by every instance. A task with file changes runs the module task, turns the
 * registered template outputs into output files, publishes them, asks the user to confirm through
 * the change manager, and then commits the confirmed changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.Persistence;
using Mimedor.Plugins;
using Mimedor.Plugins.FactoryExtensions;
using Mimedor.Utils;
using Mimedor.SoftwareFactory.Engine;
using Mimedor.SoftwareFactory.Engine.ChangeManagement;
using Mimedor.SoftwareFactory.Engine.Output;
using Mimedor.SoftwareFactory.Engine.Runtime;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;
using Mimedor.SoftwareFactory.Templates;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Packaging.Types;
using System.Diagnostics;
using Mimedor.Eventing;

namespace Mimedor.SoftwareFactory;

public class ModuleTaskProcessor
{
    private readonly IModuleTask[] _moduleTasks;
    private readonly ISoftwareFactoryEventDispatcher _eventDispatcher;
    private readonly ISolutionManager _solutionManager;
    private readonly IOutputManager _outputManager;
    private readonly BralaVo.Agent.Services.Api.ISolutionContext _solutionContext;
    private readonly ITemplateOutputProvider _outputRegistry;
    /// <summary>
    /// Keys are module ids lowercased by the constructor, and lookups ignore case, so migrations
    /// declared under "Foo" and "foo" land in one group.
    /// </summary>
    private readonly Dictionary<string, IModuleMigration[]> _migrationsByModuleId;
    /// <summary>
    /// Holds one install migration per module id, because duplicate ids (ignoring case) make the
    /// constructor's ToDictionary throw.
    /// </summary>
    private readonly Dictionary<string, IModuleOnInstallMigration> _onInstallMigrations;
    private readonly Dictionary<string, IModuleOnUninstallMigration> _onUninstallMigrations;
    private readonly IChangeManager ChangeManager;
    /// <summary>
    /// The lock is static, so migration commands are serialized across every processor instance,
    /// not just this one; the module-task handlers never take it.
    /// </summary>
    private static readonly object Lock = new object();

    public ModuleTaskProcessor(
        ISolutionManager solutionManager,
        IModuleTask[] moduleTasks,
        IModuleMigration[] moduleMigrations,
        ISoftwareFactoryEventDispatcher eventDispatcher,
        IModuleOnInstallMigration[] onInstallMigrations,
        IModuleOnUninstallMigration[] onUninstallMigrations,
        IOutputManager outputManager,
        BralaVo.Agent.Services.Api.ISolutionContext solutionContext,
        ITemplateOutputProvider outputRegistry,
        IChangeManager changeManager)
    {
        _solutionManager = solutionManager;
        _moduleTasks = moduleTasks;
        _eventDispatcher = eventDispatcher;
        _outputManager = outputManager;
        _solutionContext = solutionContext;
        _outputRegistry = outputRegistry;
        ChangeManager = changeManager;
        // Grouping before ToDictionary lets several migrations share a module id; each group
        // becomes an array that is later filtered by version range.
        _migrationsByModuleId = moduleMigrations
            .GroupBy(x => x.ModuleId.ToLowerInvariant())
            .ToDictionary(x => x.Key, x => x.ToArray(), StringComparer.OrdinalIgnoreCase);
        // ToDictionary throws ArgumentException on a second migration with the same module id
        // (case-insensitively) or on a null id, so construction fails rather than silently
        // dropping one.
        _onInstallMigrations = onInstallMigrations.ToDictionary(x => x.ModuleId, StringComparer.OrdinalIgnoreCase);
        _onUninstallMigrations = onUninstallMigrations.ToDictionary(x => x.ModuleId, StringComparer.OrdinalIgnoreCase);
        // The handler runs on a pool task, so the subscriber callback returns immediately; every
        // exception is caught inside the handler and turned into a failure message, so the started
        // task does not fault from those.
        FactoryContext.Instance.Host.Subscribe<ExecuteModuleTaskCommandMessage>(x =>
        {
            Task.Factory.StartNew(() => ExecuteModuleTaskHandler(x));
        });
        FactoryContext.Instance.Host.Subscribe<ExecuteModuleTaskWithFileChangesCommandMessage>(x =>
        {
            Task.Factory.StartNew(() => ExecuteModuleTaskHandler(x));
        });
        // Migration handlers are invoked directly on the subscriber's thread and wait on the
        // shared lock, unlike the task handlers above.
        FactoryContext.Instance.Host.Subscribe<RunModuleMigrationsCommand>(RunModuleMigrations);
        FactoryContext.Instance.Host.Subscribe<RunModuleOnInstallMigrationCommand>(RunModuleOnInstallMigrations);
        FactoryContext.Instance.Host.Subscribe<RunModuleOnUninstallMigrationCommand>(RunModuleOnUninstallMigrations);
    }

    /// <summary>
    /// Runs a module task that makes no file changes: its string result is sent back as ResultJson,
    /// and a failure never asks for shutdown.
    /// </summary>
    private void ExecuteModuleTaskHandler(ExecuteModuleTaskCommandMessage message)
    {
        var timer = Stopwatch.StartNew();
        try
        {
            // The plain command carries no context id, so any context left over on this thread is
            // cleared before tracking starts.
            TaskTracker.SetContextId(null);

            // SingleOrDefault also throws when two tasks share a TaskTypeId; that exception, like
            // the not-found one, ends in the failure message below.
            var task = _moduleTasks.SingleOrDefault(x => x.TaskTypeId == message.TaskTypeId);

            if (task == null)
            {
                throw new Exception($"No Module Task with Id '{message.TaskTypeId}' found.");
            }

            string moduleTaskResult = null;
            // The result is written through the closure, so it stays null if Execute returns null.
            TaskTracker.StartTask($"Executing Module Task: [{task.TaskTypeName}]", () =>
            {
                moduleTaskResult = task.Execute(message.Arguments);
            });

            timer.Stop();
            FactoryContext.Instance.Host.Send(new ModuleTaskExecutionCompletedEventMessage
            {
                TaskId = message.TaskId,
                ResultJson = moduleTaskResult,
                ExecutionTimeMilliseconds = timer.ElapsedMilliseconds,
            });
        }
        catch (Exception e)
        {
            // On failure the timer is read without being stopped, so the reported time covers
            // everything up to the catch.
            FactoryContext.Instance.Host.Send(new ModuleTaskExecutionFailedEventMessage
            {
                TaskId = message.TaskId,
                ErrorMessage = $"Unexpected module task exception: {e}",
                MustShutdown = false,
                ExecutionTimeMilliseconds = timer.ElapsedMilliseconds,
            });
        }
    }

    /// <summary>
    /// Runs a module task and then publishes, confirms and commits the template outputs it
    /// registered; every outcome of this path asks for shutdown.
    /// </summary>
    private void ExecuteModuleTaskHandler(ExecuteModuleTaskWithFileChangesCommandMessage message)
    {
        var timer = Stopwatch.StartNew();
        try
        {
            var applicationId = message.ApplicationId;
            // The output cache is loaded from the application's directory and handed to the
            // application manager, whose config later directs where the outputs are published.
            var outputCache = ApplicationOutputCachePersistable.Load(_solutionManager.GetApplicationConfig(applicationId).DirectoryPath);
            var application = _solutionManager.CreateApplicationManager(message.ApplicationId, outputCache, []);
            var applicationConfig = application.GetApplicationConfig();

            // Unlike the plain handler, progress is tracked under the context id supplied by the
            // command.
            TaskTracker.SetContextId(message.ContextId);

            var task = _moduleTasks.SingleOrDefault(x => x.TaskTypeId == message.TaskTypeId);
            if (task == null)
            {
                throw new Exception($"No Module Task with Id '{message.TaskTypeId}' found.");
            }

            Exception exception = null;
            // The exception is recorded before being rethrown. If StartTask returns after the task
            // threw, the branch below reports the bare exception text; if StartTask lets it
            // propagate, the outer catch reports it with the "Unexpected" prefix instead.
            var moduleTaskResult = TaskTracker.StartTask($"Executing Module Task: [{task.TaskTypeName}]", () =>
            {
                try
                {
                    return task.Execute(message.Arguments);
                }
                catch (Exception e)
                {
                    exception = e;
                    throw;
                }
            });

            if (exception != null)
            {
                FactoryContext.Instance.Host.Send(new ModuleTaskExecutionFailedEventMessage
                {
                    TaskId = message.TaskId,
                    ErrorMessage = exception.ToString(),
                    MustShutdown = true,
                    ExecutionTimeMilliseconds = timer.ElapsedMilliseconds,
                });

                return;
            }

            // With no registered outputs there is nothing to publish or confirm, so the task
            // result is sent straight away.
            if (_outputRegistry.GetTemplateOutputs().Length == 0)
            {
                TaskTracker.StartTask("No Outputs Registered. Task Completed.", () =>
                {
                    timer.Stop();
                    FactoryContext.Instance.Host.Send(new ModuleTaskExecutionCompletedEventMessage
                    {
                        TaskId = message.TaskId,
                        ResultJson = moduleTaskResult,
                        ExecutionTimeMilliseconds = timer.ElapsedMilliseconds,
                        MustShutdown = true
                    });
                });

                return;
            }

            // The output count is passed as the tracker's size for this step, matching one
            // sub-task or skip per template output.
            var outputFiles = TaskTracker.StartTask("Processing Outputs", h =>
            {
                return CreateOutputFilesFromTemplateOutputs(h, _outputRegistry.GetTemplateOutputs());
            }, _outputRegistry.GetTemplateOutputs().Length);

            // The publish step is sized at three per output file, so 4 files give a count of 12;
            // no previous output is passed, only an empty list and null.
            var publishResult = TaskTracker.StartTask("Preparing Changes", o =>
            {
                return _outputManager.Publish(o, applicationConfig, outputFiles, [], null);
            }, outputFiles.Length * 3);

            var confirmations = TaskTracker.StartTask("Staging Changes", s =>
            {
                // Statistics must be tracked for the output files before BuildUserPrompt and
                // GetStatistics read them below.
                ChangeManager.TrackStatistics(outputFiles);

                var prompt = s.StartSubTask("Gathering statistics", () =>
                {
                    var prompt = ChangeManager.BuildUserPrompt(publishResult);
                    // The prompt and, when present, the statistics get the time measured so far,
                    // which excludes any user wait because the timer is still running here.
                    prompt.ExecutionDurationMs = timer.ElapsedMilliseconds;

                    var statistics = ChangeManager.GetStatistics();
                    if (statistics is not null)
                    {
                        statistics.ExecutionDurationMs = timer.ElapsedMilliseconds;
                    }

                    return prompt;
                });

                // The timer is paused while the user answers. For example, 2 s of work, a 30 s
                // wait and 1 s of commit report 3000 ms, not 33000 ms.
                timer.Stop();
                var confirmations = ChangeManager.GetConfirmationsFromUser(prompt);
                timer.Start();
                return confirmations;
            });

            // The commit step is sized by the number of confirmations marked PerformChange;
            // rejected changes are passed in but not counted.
            TaskTracker.StartTask("Committing Changes", task =>
            {
                // UpdatePreviousOutput is false, so this commit is not meant to replace the
                // application's record of previous output.
                ChangeManager.CommitChanges(task, confirmations, new CommitChangesOptions
                {
                    UpdatePreviousOutput = false
                });
            }, confirmations.Confirmations.Count(x => x.PerformChange));

            TaskTracker.StartTask("Task Completed Successfully", () =>
            {
                timer.Stop();
                FactoryContext.Instance.Host.Send(new ModuleTaskExecutionCompletedEventMessage
                {
                    TaskId = message.TaskId,
                    ResultJson = moduleTaskResult,
                    ExecutionTimeMilliseconds = timer.ElapsedMilliseconds,
                    MustShutdown = true
                });
            });
        }
        catch (Exception e)
        {
            // Any failure before or after the user prompt, including loading the application, ends
            // here and still asks for shutdown.
            FactoryContext.Instance.Host.Send(new ModuleTaskExecutionFailedEventMessage
            {
                TaskId = message.TaskId,
                ErrorMessage = $"Unexpected module task exception: {e}",
                MustShutdown = true,
                ExecutionTimeMilliseconds = timer.ElapsedMilliseconds,
            });
        }
    }

    /// <summary>
    /// Runs the up or down migrations for one module between two versions and always answers with
    /// either completed or failed.
    /// </summary>
    private void RunModuleMigrations(RunModuleMigrationsCommand message)
    {
        // Holding the lock for the whole handler keeps migrations for different modules or
        // commands from interleaving.
        lock (Lock)
        {
            try
            {
                // Both versions must parse; an unparsable one is reported through the catch as a
                // migration failure, not as completed.
                if (!NuGetVersion.TryParse(message.FromVersion, out var fromVersion))
                {
                    throw new Exception($"FromVersion could not be parsed for Module migration [{message.ModuleId}].");
                }
                if (!NuGetVersion.TryParse(message.ToVersion, out var toVersion))
                {
                    throw new Exception($"ToVersion could not be parsed for Module migration [{message.ModuleId}].");
                }

                // Equal versions finish immediately, without even a tracker entry.
                if (fromVersion == toVersion)
                {
                    FactoryContext.Instance.Host.Send(new ModuleMigrationsCompletedCommand
                    {
                        TaskId = message.TaskId
                    });
                    return;
                }

                // A module with no migrations at all still completes; the empty tracked task only
                // records the message.
                if (!_migrationsByModuleId.TryGetValue(message.ModuleId, out var migrations))
                {
                    TaskTracker.StartTask($"No migrations found for Module: [{message.ModuleId}] - from {message.FromVersion} to {message.ToVersion}", () =>
                    {
                    });

                    FactoryContext.Instance.Host.Send(new ModuleMigrationsCompletedCommand
                    {
                        TaskId = message.TaskId
                    });
                    return;
                }

                if (toVersion > fromVersion)
                {
                    // Excludes FromVersion and includes ToVersion. From 1.0.0 to 2.0.0,
                    // migrations 1.0.0, 1.5.0, 2.0.0 and 3.0.0 give 1.5.0, 2.0.0, run in
                    // ascending order.
                    var migrationRange = $"({message.FromVersion},{message.ToVersion}]";
                    // Migrations whose own ModuleVersion does not parse are dropped instead of
                    // failing the run.
                    var upMigrations = migrations
                        .Select(migration => (Version: NuGetVersion.TryParse(migration.ModuleVersion, out var version)
                            ? version
                            : null, Migration: migration))
                        .Where(x => x.Version is not null && VersionUtility.IsWithin(x.Version, migrationRange))
                        .OrderBy(x => x.Version)
                        .Select(x => x.Migration)
                        .ToArray();
                    // The range can match nothing, for example from 1.0.0 to 1.2.0 with migrations
                    // only at 1.0.0 and 2.0.0, and that case also completes.
                    if (upMigrations.Length == 0)
                    {
                        TaskTracker.StartTask($"No migrations found for Module: [{message.ModuleId}] - from {message.FromVersion} to {message.ToVersion}", () =>
                        {
                        });
                        FactoryContext.Instance.Host.Send(new ModuleMigrationsCompletedCommand
                        {
                            TaskId = message.TaskId
                        });
                        return;
                    }
                    TaskTracker.StartTask($"Migrating Module: [{message.ModuleId}] - from {message.FromVersion} to {message.ToVersion}", task =>
                    {
                        foreach (var migration in upMigrations)
                        {
                            task.StartSubTask($"Executing Up Migration: {migration.ModuleId} {migration.ModuleVersion}", () => migration.Up());
                        }
                    }, upMigrations.Length);
                }
                else
                {
                    // Going down, the range excludes ToVersion and includes FromVersion, and the
                    // order is descending. From 2.0.0 to 1.0.0 with migrations 1.0.0, 1.5.0, 2.0.0
                    // and 3.0.0, Down runs on 2.0.0 and then 1.5.0.
                    var migrationRange = $"({message.ToVersion},{message.FromVersion}]";
                    var downMigrations = migrations
                        .Select(migration => (Version: NuGetVersion.TryParse(migration.ModuleVersion, out var version)
                            ? version
                            : null, Migration: migration))
                        .Where(x => x.Version is not null && VersionUtility.IsWithin(x.Version, migrationRange))
                        .OrderByDescending(x => x.Version)
                        .Select(x => x.Migration)
                        .ToArray();
                    if (downMigrations.Length == 0)
                    {
                        TaskTracker.StartTask($"No migrations found for Module: [{message.ModuleId}] - from {message.FromVersion} to {message.ToVersion}", () =>
                        {
                        });
                        FactoryContext.Instance.Host.Send(new ModuleMigrationsCompletedCommand
                        {
                            TaskId = message.TaskId
                        });
                        return;
                    }
                    TaskTracker.StartTask($"Migrating Module: [{message.ModuleId}] - from {message.FromVersion} to {message.ToVersion}", () =>
                    {
                        foreach (var migration in downMigrations)
                        {
                            TaskTracker.StartSubTask($"Executing Down Migration: {migration.ModuleId} {migration.ModuleVersion}", () => migration.Down());
                        }
                    }, downMigrations.Length);
                }

                // Reached only after every selected migration has run without throwing.
                FactoryContext.Instance.Host.Send(new ModuleMigrationsCompletedCommand
                {
                    TaskId = message.TaskId
                });
            }
            catch (Exception e)
            {
                // A throwing migration stops the loop; migrations that already ran are not undone
                // by this handler.
                FactoryContext.Instance.Host.Send(new ModuleMigrationFailedEventMessage
                {
                    TaskId = message.TaskId,
                    ExceptionAsString = e.ToString()
                });
            }
        }
    }

    /// <summary>
    /// Builds one output file per runnable template output, keyed by its full target path in
    /// lowercase so that paths differing only in case collide.
    /// </summary>
    private IOutputFile[] CreateOutputFilesFromTemplateOutputs(TrackedTask task, ITemplateOutput[] templateOutputs)
    {
        var outputFilesByTargetPath = new Dictionary<string, IOutputFile>();
        foreach (var templateOutput in templateOutputs)
        {
            var fullLocationPathWithFileName = templateOutput.FileMetadata.GetFullLocationPathWithFileName();
            var fullLocationPathWithFileNameNormalized = fullLocationPathWithFileName.ToLowerInvariant();
            // A skipped output does not claim its path, so a later runnable output may still
            // target the same file.
            if (!templateOutput.CanRunTemplate())
            {
                task.SkipTask($"Output skipped: {fullLocationPathWithFileName}");
                continue;
            }

            // Two runnable outputs for "src/A.cs" and "src/a.cs" share the key "src/a.cs", so the
            // second one throws and fails the whole task.
            if (outputFilesByTargetPath.TryGetValue(fullLocationPathWithFileNameNormalized, out var outputFile))
            {
                throw new Exception("More than one registered output is trying to output to the same path.\n" +
                                    $"    Path: {fullLocationPathWithFileName}.");
            }

            task.StartSubTask($"Output found: {fullLocationPathWithFileName}", () =>
            {
                // No existing file log is supplied, so every output file is built without a prior
                // log entry.
                outputFilesByTargetPath.Add(fullLocationPathWithFileNameNormalized, GetOutputFile(templateOutput, existingFileLog: null));
            });
        }

        return outputFilesByTargetPath.Values.ToArray();
    }

    private IOutputFile GetOutputFile(ITemplateOutput templateOutput, IOutputLogFile existingFileLog)
    {
        // Binary outputs get the binary file type; for both types the project is null unless the
        // output also implements IProjectOutput.
        if (templateOutput is ITemplateBinaryOutput)
        {
            return new OutputBinaryFile((templateOutput as IProjectOutput)?.Project, templateOutput, existingFileLog, _eventDispatcher, _solutionContext);
        }

        return new OutputFile((templateOutput as IProjectOutput)?.Project, templateOutput, existingFileLog, _eventDispatcher, _solutionContext);
    }

    private void RunModuleOnInstallMigrations(RunModuleOnInstallMigrationCommand message)
    {
        lock (Lock)
        {
            try
            {
                // The module id is matched with ==, which is ordinal and case-sensitive, even though
                // the dictionary itself ignores case.
                var onInstallMigrations = _onInstallMigrations
                    .Where(x => x.Key == message.ModuleId)
                    .Select(x => x.Value)
                    .ToList();

                if (onInstallMigrations.Count == 0)
                {
                    // "Unknown" is only the label used when no module id is given; completion is still
                    // sent afterwards.
                    TaskTracker.StartTask($"No migrations found for Modules: [{message.ModuleId ?? "Unknown"}]", task =>
                    {
                    });
                }
                else
                {
                    TaskTracker.StartTask($"Executing migrations for Modules: [{message.ModuleId ?? "Unknown"}]", task =>
                    {
                        // Because the dictionary keys are unique, at most one install migration
                        // can match here.
                        foreach (var migration in onInstallMigrations)
                        {
                            task.StartSubTask($"Executing migration: {migration.ModuleId}", () => migration.OnInstall());
                        }
                    }, onInstallMigrations.Count);
                }

                // Completion is sent whether or not a migration was found.
                FactoryContext.Instance.Host.Send(new ModuleMigrationsCompletedCommand
                {
                    TaskId = message.TaskId
                });
            }
            catch (Exception e)
            {
                FactoryContext.Instance.Host.Send(new ModuleMigrationFailedEventMessage
                {
                    TaskId = message.TaskId,
                    ExceptionAsString = e.ToString()
                });
            }
        }
    }

    private void RunModuleOnUninstallMigrations(RunModuleOnUninstallMigrationCommand message)
    {
        lock (Lock)
        {
            try
            {
                // Same matching rule as the install path: the exact, case-sensitive module id.
                var onUninstallMigrations = _onUninstallMigrations
                    .Where(x => x.Key == message.ModuleId)
                    .Select(x => x.Value)
                    .ToList();

                // As with install, a missing or unmatched module id only logs an empty tracked
                // task before completing.
                if (onUninstallMigrations.Count == 0)
                {
                    TaskTracker.StartTask($"No migrations found for Modules: [{message.ModuleId ?? "Unknown"}]", task =>
                    {
                    });
                }
                else
                {
                    TaskTracker.StartTask($"Executing migrations for Modules: [{message.ModuleId ?? "Unknown"}]", () =>
                    {
                        foreach (var migration in onUninstallMigrations)
                        {
                            // A throwing OnUninstall skips the completion message and falls to the
                            // failure message below.
                            TaskTracker.StartSubTask($"Executing migration: {migration.ModuleId}", () => migration.OnUninstall());
                        }
                    }, onUninstallMigrations.Count);
                }

                FactoryContext.Instance.Host.Send(new ModuleMigrationsCompletedCommand
                {
                    TaskId = message.TaskId
                });
            }
            catch (Exception e)
            {
                FactoryContext.Instance.Host.Send(new ModuleMigrationFailedEventMessage
                {
                    TaskId = message.TaskId,
                    ExceptionAsString = e.ToString()
                });
            }
        }
    }
}
