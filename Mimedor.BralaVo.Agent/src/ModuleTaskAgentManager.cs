/*
 * Starts and tracks one module task host process per context id and bridges it to the .NET side.
 * GetOrStartAsync reuses or creates a manager and returns a task that completes when the host
 * reports it is ready; a static, lock-guarded list keeps managers unique per context. Calls such
 * as ExecuteModuleTask store a completion source under a fresh id and send a command, and host
 * replies, routed by runtime type to HandleDynamic overloads, complete, fault or remove it. Other
 * host messages become events on a wrapped aggregator, and subscribed UI events are sent back to
 * the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Globalization;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.BralaVo.Agent.Utils;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;
using Mimedor.SoftwareFactory.Helpers;
using Mimedor.BralaVo.Common.Exceptions;

namespace Mimedor.BralaVo.Agent;

public partial class ModuleTaskAgentManager : ProcessManager, IDisposable
{
    /// <summary>
    /// Pending calls to the host, keyed by the generated task id that the host echoes back in its
    /// completion or failure message. Entries that are still here keep ShutDownIfNotBusy from
    /// stopping the host, and ShutDown cancels them.
    /// </summary>
    private readonly AsyncTaskRegistry _asyncTaskRegistry = new();
    /// <summary>
    /// Supplies the ApplicationId stamped on every execute command, decides whether GetOrStartAsync
    /// can reuse this manager, and is sent back unchanged whenever the host asks for its execution
    /// context.
    /// </summary>
    private readonly ModuleTaskExecutionContextResponse _executionContextResponse;
    /// <summary>
    /// Every subscription and publication of this manager goes through this wrapper, which is built
    /// from the caller's aggregator and this manager's context id.
    /// </summary>
    private readonly ContextFilteringEventAggregator _eventAggregator;
    /// <summary>
    /// Built once per instance, so repeated DebounceShutdown calls share one counter and only the
    /// most recent one can trigger ShutDownIfNotBusy.
    /// </summary>
    private readonly Action<int> _debounceShutdownAction;
    private readonly string _contextId;
    /// <summary>
    /// Holds the actions returned by Subscribe. ShutDown runs and then clears them, so a second
    /// ShutDown has nothing left to unsubscribe.
    /// </summary>
    private readonly List<Action> _unsubscribes;

    private ModuleTaskAgentManager(
        string filePath,
        string workingDirectory,
        string contextId,
        IEnumerable<string> arguments,
        IEventAggregator eventAggregator,
        ModuleTaskExecutionContextResponse executionContextResponse) : base(filePath, workingDirectory, arguments)
    {
        _contextId = contextId;
        _executionContextResponse = executionContextResponse ?? throw new ArgumentNullException(nameof(executionContextResponse));
        _eventAggregator = new ContextFilteringEventAggregator(eventAggregator, contextId);
        // Debounce wraps ShutDownIfNotBusy, so a shutdown request only acts if no newer request
        // arrives during its delay.
        _debounceShutdownAction = Debounce(ShutDownIfNotBusy);

        // Each subscribed UI event is forwarded to the host by one of the Handle overloads below
        // for as long as this manager is alive.
        _unsubscribes =
        [
            _eventAggregator.Subscribe<Events.AcknowledgePromptAttachDebugger>(Handle),
            _eventAggregator.Subscribe<Events.ConfirmFileChangesMessage>(Handle),
            _eventAggregator.Subscribe<Events.SoftwareFactoryIgnoreChangeMessage>(Handle),
            _eventAggregator.Subscribe<Events.SoftwareFactoryUnignoreChangeMessage>(Handle)
        ];
    }

    // ======================================================================
    // Begin Factory Bound Methods Section
    // ======================================================================

    // These are methods on this class which bridge the .NET and Node.js codebases together.

    private void Handle(Events.AcknowledgePromptAttachDebugger payload)
    {
        Send(new AcknowledgePromptAttachDebugger());
    }

    private void Handle(Events.ConfirmFileChangesMessage payload)
    {
        // Each confirmation is copied into the shared messaging type, and ToList materializes the
        // result before Send is called.
        Send(new ConfirmFileChangesMessage(payload.Confirmations.Select(x => new ChangeConfirmation(
            x.FileName,
            x.PerformChange,
            x.IsIgnored)).ToList()));
    }

    private void Handle(Events.SoftwareFactoryIgnoreChangeMessage payload)
    {
        Send(new IgnoreChangeMessage
        {
            CorrelationId = payload.CorrelationId,
            Path = payload.Path,
            Notes = payload.Notes
        });
    }

    private void Handle(Events.SoftwareFactoryUnignoreChangeMessage payload)
    {
        Send(new UnignoreChangeMessage
        {
            CorrelationId = payload.CorrelationId,
            Path = payload.Path
        });
    }

    // ======================================================================
    // End Factory Bound Methods Section
    // ======================================================================

    private readonly static Lock Lock = new();
    /// <summary>
    /// All live managers in the process. Reads and writes happen under Lock, and each Start adds
    /// one entry and each ShutDown removes one.
    /// </summary>
    private static readonly List<ModuleTaskAgentManager> Instances = [];

    public static Task<ModuleTaskAgentManager> GetOrStartAsync(ModuleTaskExecutionContextResponse executionContext, IEventAggregator eventAggregator)
    {
        // System.Threading.Lock is re-entrant, so the nested Start and ShutDown calls made from
        // here on the same thread can take the lock again without blocking.
        using var _ = Lock.EnterScope();
        // Only one manager may exist for each context. SingleOrDefault throws if the list ever
        // holds two managers for the same id, so Instances must stay unique by context id. One
        // started for another application is not reused: Start below replaces it.
        var existing = Instances.SingleOrDefault(x => x._contextId == executionContext.ContextId);
        if (existing is not null && existing._executionContextResponse.ApplicationId == executionContext.ApplicationId)
        {
            return Task.FromResult(existing);
        }

        // The executable, working directory and base arguments come from the environment helper;
        // the two values appended below go after them.
        var (filePath, workingDirectory, arguments) = EnvironmentHelpers.GetModuleTasksHostStartInfo();

        var taskCompletionSource = new TaskCompletionSource<ModuleTaskAgentManager>();
        // Each argument is wrapped in double quotes. For example, with AttachDebugger false and
        // process id 4321, the last two arguments are "False" and "4321", quotes included, because
        // bool.ToString yields "False".
        var instance = new ModuleTaskAgentManager(
            filePath,
            workingDirectory,
            executionContext.ContextId,
            arguments
                .Append(executionContext.AttachDebugger.ToString())
                .Append(Environment.ProcessId.ToString(CultureInfo.InvariantCulture))
                .Select(x => $"\"{x}\""),
            eventAggregator,
            executionContext);

        // The handlers are hooked up before Start, so a ready message that arrives at once is
        // still seen and the returned task completes.
        instance.OnReady += (_, _) => taskCompletionSource.SetResult(instance);
        // An initialization failure from the host faults the returned task with an Exception whose
        // text is the host's message. HandleDynamic then shuts this manager down.
        instance.OnInitializationFailure += (_, args) => taskCompletionSource.SetException(new Exception(args.Message));
        instance.Start();

        return taskCompletionSource.Task;
    }

    public static void Shutdown(string contextId)
    {
        using var _ = Lock.EnterScope();
        // Nothing happens for an unknown context id. Otherwise the manager is stopped and removed,
        // and that context's temporary files are cleaned up in the background.
        var existing = Instances.SingleOrDefault(x => x._contextId == contextId);
        if (existing is null)
        {
            return;
        }

        existing.ShutDown();
        TemporaryFilesHelper.CleanupInBackgroundThread(contextId);
    }

    public void Start()
    {
        using var _ = Lock.EnterScope();
        // Start can be called on a new instance while another one for the same context is still
        // listed, for example when the application id differs. The old one is shut down and
        // dropped first, so the list stays unique by context id.
        var existing = Instances.SingleOrDefault(x => x._contextId == _contextId);
        if (existing is not null)
        {
            existing.ShutDown();
            Instances.Remove(existing);
        }

        Instances.Add(this);
        // If the process run reports an error, it is written to the console, this manager is shut
        // down, and the UI receives a critical error event carrying the exception message.
        Run(e =>
        {
            Console.WriteLine(e);
            ShutDown();
            _eventAggregator.Publish(new Events.SoftwareFactoryErrorMessage($"Critical Error: {e.Message}"));
        });
    }

    public Task<string> ExecuteModuleTask(string taskTypeId, params string[] arguments)
    {
        // The id is a new GUID, so TryAdd fails only if an equal key is already pending.
        // Registering before Send means a reply that arrives at once still finds its entry.
        var taskId = Guid.NewGuid().ToString();
        var taskCompletionSource = new TaskCompletionSource<string>();

        if (!_asyncTaskRegistry.TryAdd(taskId, taskCompletionSource))
        {
            throw new Exception($"Unexpectedly unable to create async Module Task with TaskTypeId: {taskTypeId}");
        }

        Send(new ExecuteModuleTaskCommandMessage
        {
            ApplicationId = _executionContextResponse.ApplicationId,
            TaskId = taskId,
            TaskTypeId = taskTypeId,
            Arguments = arguments
        });

        // The task gets the host's ResultJson on completion, faults with the host's error message
        // on failure, and is canceled if ShutDown runs first.
        return taskCompletionSource.Task;
    }

    public Task ExecuteModuleTaskWithFileChanges(string contextId, string taskTypeId, string[] arguments)
    {
        var taskId = Guid.NewGuid().ToString();
        var taskCompletionSource = new TaskCompletionSource<string>();

        // Registered as a string source, like ExecuteModuleTask, so the same completion and
        // failure handlers resolve it through the generic TryRemove.
        if (!_asyncTaskRegistry.TryAdd(taskId, taskCompletionSource))
        {
            throw new Exception($"Unexpectedly unable to create async Module Task with TaskTypeId: {taskTypeId}");
        }

        Send(new ExecuteModuleTaskWithFileChangesCommandMessage
        {
            ContextId = contextId,
            ApplicationId = _executionContextResponse.ApplicationId,
            TaskId = taskId,
            TaskTypeId = taskTypeId,
            Arguments = arguments
        });

        // Returns at once and does not wait for the host. The registered entry stays pending until
        // the host replies, so ShutDownIfNotBusy still treats the manager as busy until then.
        return Task.CompletedTask;
    }

    public Task RunMigrations(string moduleId, string fromVersion, string toVersion)
    {
        var uniqueId = Guid.NewGuid().ToString();
        // A non-generic source is used because migrations return no value. Only the migration
        // handlers, which call the non-generic TryRemove, can resolve it.
        var taskCompletionSource = new TaskCompletionSource();

        if (!_asyncTaskRegistry.TryAdd(uniqueId, taskCompletionSource))
        {
            throw new Exception($"Unexpectedly unable to create async Module Migration for Module: {moduleId} [{fromVersion}, {toVersion}]");
        }

        Send(new RunModuleMigrationsCommand
        {
            TaskId = uniqueId,
            ModuleId = moduleId,
            FromVersion = fromVersion,
            ToVersion = toVersion
        });

        // Completes when ModuleMigrationsCompletedCommand arrives. It faults with a
        // HandledException on ModuleMigrationFailedEventMessage, and is canceled by ShutDown.
        return taskCompletionSource.Task;
    }

    public Task RunOnInstallMigrations(string moduleId)
    {
        var uniqueId = Guid.NewGuid().ToString();
        // Uses the same registration pattern as RunMigrations and is resolved by the same two
        // migration handlers.
        var taskCompletionSource = new TaskCompletionSource();

        if (!_asyncTaskRegistry.TryAdd(uniqueId, taskCompletionSource))
        {
            throw new Exception($"Unexpectedly unable to create async Module Migration for Module: {moduleId}");
        }

        Send(new RunModuleOnInstallMigrationCommand
        {
            TaskId = uniqueId,
            ModuleId = moduleId
        });

        return taskCompletionSource.Task;
    }

    public Task RunOnUninstallMigrations(string moduleId)
    {
        var uniqueId = Guid.NewGuid().ToString();
        // Uses the same registration pattern as RunMigrations and is resolved by the same two
        // migration handlers.
        var taskCompletionSource = new TaskCompletionSource();

        if (!_asyncTaskRegistry.TryAdd(uniqueId, taskCompletionSource))
        {
            throw new Exception($"Unexpectedly unable to create async Module Migration for Module: {moduleId}");
        }

        Send(new RunModuleOnUninstallMigrationCommand
        {
            TaskId = uniqueId,
            ModuleId = moduleId
        });

        return taskCompletionSource.Task;
    }

    public void ShutDown()
    {
        using var _ = Lock.EnterScope();
        // Unsubscribing first stops UI events from being sent to a host that is about to stop.
        _unsubscribes.ForEach(x => x());
        _unsubscribes.Clear();
        // Every pending call is canceled here, so callers awaiting ExecuteModuleTask or a
        // migration get a canceled task instead of waiting forever.
        _asyncTaskRegistry.CancelAll();
        Stop();
        Instances.Remove(this);
        // The completion event is published after the manager has been removed from Instances, so
        // a handler that starts a new manager for this context finds no old one.
        _eventAggregator.Publish(new Events.ModuleTaskShutDownCompletedMessage());
    }

    public void ShutDownIfNotBusy(int milliseconds)
    {
        // While any call is pending, the check is rescheduled with the same delay instead of
        // stopping the host. For example, with 5000 ms it runs again about every 5 s until the
        // registry is empty.
        if (!_asyncTaskRegistry.IsEmpty)
        {
            Console.WriteLine("Server : Still busy with Task");
            DebounceShutdown(milliseconds);
            return;
        }

        Console.WriteLine("Server : Shutting down");
        ShutDown();
    }

    public void DebounceShutdown(int milliseconds)
    {
        _debounceShutdownAction(milliseconds);
    }

    protected override void Dispatch(IMessage message)
    {
        // The cast to dynamic selects the HandleDynamic overload at run time from the message's
        // actual type, including the private overloads declared here.
        HandleDynamic((dynamic)message);
    }

    public void HandleDynamic(TaskExecutionStartedMessage message)
    {
        _eventAggregator.Publish(new Events.SoftwareFactoryExecutionStartedMessage());
    }

    /// <summary>
    /// Private and only subscribed by GetOrStartAsync, so they exist only to complete the task
    /// returned from it.
    /// </summary>
    private event EventHandler<EventArgs>? OnReady;
    private event EventHandler<ErrorEventArgs>? OnInitializationFailure;

    private void HandleDynamic(ModuleTaskInitializationFailed message)
    {
        OnInitializationFailure?.Invoke(this, new ErrorEventArgs(message.Exception));
        ShutDown();
    }

    private void HandleDynamic(ModuleTaskExecutionCompletedEventMessage message)
    {
        // The entry is removed before it is completed, so an id is resolved at most once. An id
        // that is unknown here, or was already canceled by ShutDown, makes this handler throw.
        if (!_asyncTaskRegistry.TryRemove<string>(message.TaskId, out var completionSource))
        {
            throw new Exception("Unexpectedly unable to resolve async Module Task for [ModuleTaskExecutionCompletedEventMessage]");
        }

        completionSource.SetResult(message.ResultJson);

        _eventAggregator.Publish(new Events.SoftwareFactoryExecutionCompletedMessage(message.ExecutionTimeMilliseconds, true));

        // SetResult has already run, so the caller has its result before ShutDown cancels any
        // other calls that are still pending.
        if (message.MustShutdown)
        {
            ShutDown();
        }
    }

    private void HandleDynamic(ModuleTaskExecutionFailedEventMessage message)
    {
        // The same lookup as for completion. The caller's task faults with the host's error
        // message, and the UI gets a completion event with success set to false.
        if (!_asyncTaskRegistry.TryRemove<string>(message.TaskId, out var completionSource))
        {
            throw new Exception("Unexpectedly unable to resolve async Module Task for [ModuleTaskExecutionFailedEventMessage]");
        }

        completionSource.SetException(new Exception(message.ErrorMessage));
        _eventAggregator.Publish(new Events.SoftwareFactoryExecutionCompletedMessage(message.ExecutionTimeMilliseconds, false));

        if (message.MustShutdown)
        {
            ShutDown();
        }
    }

    private void HandleDynamic(ModuleMigrationsCompletedCommand message)
    {
        // Migration entries were stored with a non-generic source, so they are removed through the
        // non-generic TryRemove.
        if (!_asyncTaskRegistry.TryRemove(message.TaskId, out var completionSource))
        {
            throw new Exception("Unexpectedly unable to resolve async Module Task for [ModuleMigrationsCompletedCommand]");
        }

        completionSource.SetResult();
    }

    private void HandleDynamic(ModuleMigrationFailedEventMessage message)
    {
        if (!_asyncTaskRegistry.TryRemove(message.TaskId, out var completionSource))
        {
            throw new Exception("Unexpectedly unable to resolve async Module Task for [ModuleMigrationFailedEventMessage]");
        }

        // The host's exception text is logged, then wrapped in a ModuleTaskFailedException inside
        // a HandledException that the awaiting caller receives.
        Mimedor.Utils.Logging.Log.Failure(message.ExceptionAsString);
        completionSource.SetException(new HandledException(new ModuleTaskFailedException(message.ExceptionAsString)));
    }

    private void HandleDynamic(ModuleTaskAgentReadyMessage _)
    {
        OnReady?.Invoke(this, EventArgs.Empty);
    }

    private void HandleDynamic(ModuleTaskExecutionContextRequest _)
    {
        Console.WriteLine("Server : ModuleTaskExecutionContextRequest");
        // The host asks for its execution context, and the response given to GetOrStartAsync is
        // sent back unchanged.
        Send(_executionContextResponse);
    }

    private void HandleDynamic(FileSystemChangeMessage message)
    {
        // A single change and its deviation are copied field by field into the event types and
        // published together as one file system change event.
        _eventAggregator.Publish(new IpcEvents.SoftwareFactoryFileSystemChange(
            new Events.SoftwareFactoryPromptChangeMessage_FileChange(
                correlationId: message.Change.CorrelationId,
                id: message.Change.Id,
                fileName: message.Change.FileName,
                relativePath: message.Change.RelativePath,
                previousRelativePath: message.Change.PreviousRelativePath,
                changeType: message.Change.ChangeType,
                isIgnored: message.Change.IsIgnored,
                isIgnoredNotes: message.Change.IsIgnoredNotes,
                isSameAsPreviousRun: message.Change.IsSameAsPreviousRun,
                insertions: message.Change.Insertions,
                deletions: message.Change.Deletions,
                diffPathLeft: message.Change.DiffPathLeft,
                diffPathRight: message.Change.DiffPathRight,
                hasDestructiveChanges: message.Change.HasDestructiveChanges),
            new Events.SoftwareFactoryPromptChangeMessage_FileDeviation(
                correlationId: message.Deviation.CorrelationId,
                fileName: message.Deviation.FileName,
                relativePath: message.Deviation.RelativePath,
                count: message.Deviation.Count,
                diffPathLeft: message.Deviation.DiffPathLeft,
                diffPathRight: message.Deviation.DiffPathRight,
                approvedByAccountName: message.Deviation.ApprovedByAccountName,
                approvedByDisplayName: message.Deviation.ApprovedByDisplayName,
                approvedAt: message.Deviation.ApprovedAt,
                updatedByAccountName: message.Deviation.UpdatedByAccountName,
                updatedByDisplayName: message.Deviation.UpdatedByDisplayName,
                updatedAt: message.Deviation.UpdatedAt,
                notes: message.Deviation.Notes)));
    }

    private void HandleDynamic(PromptFileChangesMessage message)
    {
        // The changes and deviations are copied field by field into event types, and ToList
        // materializes both lists before the event is published.
        _eventAggregator.Publish(new Events.SoftwareFactoryPromptChangeMessage(
            outputLocationPath: message.OutputLocationPath,
            totalManagedFiles: message.TotalManagedFiles,
            totalManagedLines: message.TotalManagedLines,
            totalManagedCharacters: message.TotalManagedCharacters,
            executionDurationMs: message.ExecutionDurationMs,
            changes: message.Changes.Select(x => new Events.SoftwareFactoryPromptChangeMessage_FileChange(
                correlationId: x.CorrelationId,
                id: x.Id,
                fileName: x.FileName,
                relativePath: x.RelativePath,
                previousRelativePath: x.PreviousRelativePath,
                changeType: x.ChangeType,
                isIgnored: x.IsIgnored,
                isIgnoredNotes: x.IsIgnoredNotes,
                isSameAsPreviousRun: x.IsSameAsPreviousRun,
                insertions: x.Insertions,
                deletions: x.Deletions,
                diffPathLeft: x.DiffPathLeft,
                diffPathRight: x.DiffPathRight,
                hasDestructiveChanges: x.HasDestructiveChanges)).ToList(),
            deviations: message.Deviations.Select(x => new Events.SoftwareFactoryPromptChangeMessage_FileDeviation(
                    correlationId: x.CorrelationId,
                    fileName: x.FileName,
                    relativePath: x.RelativePath,
                    count: x.Count,
                    diffPathLeft: x.DiffPathLeft,
                    diffPathRight: x.DiffPathRight,
                    approvedByAccountName: x.ApprovedByAccountName,
                    approvedByDisplayName: x.ApprovedByDisplayName,
                    approvedAt: x.ApprovedAt,
                    updatedByAccountName: x.UpdatedByAccountName,
                    updatedByDisplayName: x.UpdatedByDisplayName,
                    updatedAt: x.UpdatedAt,
                    notes: x.Notes)
            ).ToList()
        ));
    }

    private static void HandleDynamic(FactoryExecutionCompletedMessage _)
    {
        // The "top level" generation command has been completed
    }

    public void HandleDynamic(SoftwareFactoryExecutionStatisticsMessage _)
    {
        // We don't handle this one in UI
    }

    private void HandleDynamic(PromptAttachDebuggerMessage message)
    {
        Console.WriteLine("Prompt Attach Debugger");
        _eventAggregator.Publish(new Events.SoftwareFactoryPromptAttachDebugger(message.ProcessName, message.ProcessId));
    }

    private void HandleDynamic(TaskStartedMessage message)
    {
        Console.WriteLine($"Task Started: {message.Id} ({message.Message})");
        // Tasks from the module task host always allow sub-tasks.
        _eventAggregator.Publish(new Events.TaskStartedMessage(
            id: message.Id,
            message: message.Message,
            parentId: message.ParentId,
            taskCount: message.TaskCount,
            allowSubTasks: true));
    }

    private void HandleDynamic(TaskCompletedMessage message)
    {
        Console.WriteLine($"Task Completed: {message.Id}");
        _eventAggregator.Publish(new Events.TaskCompletedMessage(
            id: message.Id,
            message: message.Message,
            elapsedMilliseconds: message.ElapsedMilliseconds,
            incrementsParentTaskCount: message.IncrementsParentTaskCount));
    }

    private void HandleDynamic(TaskSkippedMessage message)
    {
        Console.WriteLine($"Task Skipped: {message.Message}");
        // Only the skip message is forwarded, and the second constructor argument is left at its
        // default value.
        _eventAggregator.Publish(new Events.TaskSkippedMessage(message.Message, default));
    }

    private void HandleDynamic(ElementErrorMessage message)
    {
        Console.WriteLine($"Element Error Message: {message.Message}");
        _eventAggregator.Publish(new Events.ElementErrorMessage(
            applicationId: message.ApplicationId,
            designerId: message.DesignerId,
            elementId: message.ElementId,
            elementDisplayText: message.ElementDisplayText,
            message: message.Message,
            stackTrace: message.StackTrace));
    }

    private void HandleDynamic(WarningMessage message)
    {
        Console.WriteLine($"Server Warning: {message.Message}");
        // The Warning, Debug, Information and Error handlers differ only in the category string
        // that they attach to the console output event.
        _eventAggregator.Publish(new IpcEvents.ConsoleOutputMessage(category: "Warning", message: message.Message));
    }

    private void HandleDynamic(DebugMessage message)
    {
        Console.WriteLine($"Server Debug: {message.Message}");
        _eventAggregator.Publish(new IpcEvents.ConsoleOutputMessage(category: "Debug", message: message.Message));
    }

    private void HandleDynamic(InformationMessage message)
    {
        Console.WriteLine($"Server Info: {message.Message}");
        _eventAggregator.Publish(new IpcEvents.ConsoleOutputMessage(category: "Information", message: message.Message));
    }

    private void HandleDynamic(ErrorMessage message)
    {
        Console.WriteLine($"Server Error: {message.Message}");
        _eventAggregator.Publish(new IpcEvents.ConsoleOutputMessage(category: "Error", message: message.Message));
    }

    private void HandleDynamic(FriendlyErrorMessage message)
    {
        Console.WriteLine($"Server Error: {message.Message}");
        // Friendly errors keep their parent task id and are flagged as markdown, as in
        // SoftwareFactoryProcessManager. Plain ErrorMessage does neither.
        _eventAggregator.Publish(new IpcEvents.ConsoleOutputMessage(category: "Error", message: message.Message, taskId: message.ParentId, hasMarkdown: true));
    }

    public override void HandleDynamic(ClientErrorMessage message)
    {
        // The base handling runs first, then the error text is published to the UI.
        base.HandleDynamic(message);
        _eventAggregator.Publish(new Events.SoftwareFactoryErrorMessage(message.Error));
    }

    /// <summary>
    /// Each call increments a shared counter and starts a delay. When the delay ends, func runs
    /// only if no later call has incremented the counter since. For example, calls at 0 ms and 100
    /// ms with 500 ms: at 500 ms current is 1 and last is 2, so it is skipped, and at 600 ms it
    /// runs.
    /// </summary>
    private static Action<int> Debounce(Action<int> func)
    {
        var last = 0;
        return milliseconds =>
        {
            var current = Interlocked.Increment(ref last);
            Task.Delay(milliseconds).ContinueWith(task =>
            {
                if (current == last)
                {
                    func(milliseconds);
                }

                task.Dispose();
            });
        };
    }

    /// <summary>
    /// Holds completion sources of either kind behind IItem, so CancelAll can cancel them without
    /// knowing their result type. The concurrent dictionary lets additions, removals and
    /// cancellation happen on different threads.
    /// </summary>
    private class AsyncTaskRegistry
    {
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, IItem> _taskCompletionSources = new();

        public bool IsEmpty => _taskCompletionSources.IsEmpty;

        public bool TryAdd(string key, TaskCompletionSource taskCompletionSource)
        {
            return _taskCompletionSources.TryAdd(key, new Item(taskCompletionSource));
        }

        public bool TryAdd<T>(string key, TaskCompletionSource<T> taskCompletionSource)
        {
            return _taskCompletionSources.TryAdd(key, new Item<T>(taskCompletionSource));
        }

        public bool TryRemove(string key, out TaskCompletionSource? taskCompletionSource)
        {
            if (_taskCompletionSources.TryRemove(key, out var item))
            {
                // The cast assumes the entry was added through the non-generic TryAdd, because
                // Item and Item<T> are different record types.
                taskCompletionSource = ((Item)item).TaskCompletionSource;
                return true;
            }

            taskCompletionSource = null;
            return false;
        }

        public bool TryRemove<T>(string key, out TaskCompletionSource<T>? taskCompletionSource)
        {
            if (_taskCompletionSources.TryRemove(key, out var item))
            {
                // The cast requires the entry to have been added through TryAdd<T> with the same
                // T, which is string for task execution.
                taskCompletionSource = ((Item<T>)item).TaskCompletionSource;
                return true;
            }

            taskCompletionSource = null;
            return false;
        }

        public void CancelAll()
        {
            // Takes a snapshot of the keys and removes each entry. An entry is canceled only if
            // this call removed it, so an entry that a reply handler removed at the same moment is
            // skipped.
            foreach (var item in _taskCompletionSources.Keys.Select(key => _taskCompletionSources.TryRemove(key, out var item) ? item : null).OfType<IItem>())
            {
                item.SetCanceled();
            }
        }

        private interface IItem
        {
            void SetCanceled();
            object TaskCompletionSource { get; }
        }

        private record Item(TaskCompletionSource TaskCompletionSource) : IItem
        {
            public void SetCanceled() => TaskCompletionSource.SetCanceled();
            object IItem.TaskCompletionSource => TaskCompletionSource;
        }

        private record Item<T>(TaskCompletionSource<T> TaskCompletionSource) : IItem
        {
            public void SetCanceled() => TaskCompletionSource.SetCanceled();
            object IItem.TaskCompletionSource => TaskCompletionSource;
        }
    }

    /// <summary>
    /// Its Message becomes the text of the Exception that faults the task returned from
    /// GetOrStartAsync.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public string Message { get; }

        public ErrorEventArgs(string message)
        {
            Message = message;
        }
    }

    internal partial class ModuleTaskFailedException : Exception
    {
        public string ExceptionAsString { get; }
    }

    /// <summary>
    /// Only finalization is suppressed here. Stopping the host, canceling pending calls and
    /// deregistering happen in ShutDown.
    /// </summary>
    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
