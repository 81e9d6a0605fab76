/*
 * Runs one child process per context id and links it to the event aggregator in both directions.
 * Agent events reach the private Handle overloads, which turn them into shared messaging types and
 * Send them to the process. Messages coming back from the process reach Dispatch, which picks a
 * HandleDynamic overload by the message's runtime type and republishes it as an agent event,
 * usually echoing it to the console as well. A static list guarded by one lock tracks running
 * instances, so the static Cancel, Restart and Shutdown can find an instance by context id. The
 * expected order is: construct, Start, then ShutDown, either called directly or reached through
 * OnProcessExited or a critical error.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Mimedor.BralaVo.Agent.Events;
using Mimedor.BralaVo.Agent.IpcEvents;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.SoftwareFactory.Helpers;
using Mimedor.SoftwareFactory.SharedMessaging;
using AcknowledgePromptAttachDebugger = Mimedor.BralaVo.Agent.Events.AcknowledgePromptAttachDebugger;
using ChangeConfirmation = Mimedor.BralaVo.Agent.Events.ChangeConfirmation;
using ConfirmFileChangesMessage = Mimedor.BralaVo.Agent.Events.ConfirmFileChangesMessage;
using ElementErrorMessage = Mimedor.SoftwareFactory.SharedMessaging.ElementErrorMessage;
using TaskCompletedMessage = Mimedor.SoftwareFactory.SharedMessaging.TaskCompletedMessage;
using TaskSkippedMessage = Mimedor.SoftwareFactory.SharedMessaging.TaskSkippedMessage;
using TaskStartedMessage = Mimedor.SoftwareFactory.SharedMessaging.TaskStartedMessage;

namespace Mimedor.BralaVo.Agent;

public class SoftwareFactoryProcessManager : ProcessManager, IDisposable
{
    /// <summary>
    /// This lock guards Instances for Start, ShutDown and the static Cancel, Restart and Shutdown.
    /// GetInstance reads under it as well.
    /// </summary>
    private static readonly Lock Lock = new();
    /// <summary>
    /// Only Start adds to this list, and it first removes any instance with the same context id, so
    /// the list holds at most one instance per context id.
    /// </summary>
    private static ICollection<SoftwareFactoryProcessManager> Instances { get; } = new List<SoftwareFactoryProcessManager>();

    private readonly string _contextId;
    private readonly ExecutionContextResponse _executionContextResponse;
    private readonly IEventAggregator _eventAggregator;
    private readonly List<Action> _unsubscribes;

    public SoftwareFactoryProcessManager(
        string filePath,
        string workingDirectory,
        string contextId,
        IEnumerable<string> arguments,
        IEventAggregator eventAggregator,
        ExecutionContextResponse executionContextResponse) : base(filePath, workingDirectory, arguments)
    {
        _contextId = contextId;
        _executionContextResponse = executionContextResponse;
        // Every subscription and publish in this class goes through this wrapper, which is built
        // with the context id, rather than through the aggregator that was passed in.
        _eventAggregator = new ContextFilteringEventAggregator(eventAggregator, contextId);

        // Each Subscribe returns an Action that undoes it. ShutDown runs all of them and then
        // clears the list, so a second ShutDown has nothing left to unsubscribe.
        _unsubscribes =
        [
            _eventAggregator.Subscribe<AcknowledgePromptAttachDebugger>(Handle),
            _eventAggregator.Subscribe<ConfirmFileChangesMessage>(Handle),
            _eventAggregator.Subscribe<SoftwareFactoryIgnoreChangeMessage>(Handle),
            _eventAggregator.Subscribe<SoftwareFactoryUnignoreChangeMessage>(Handle),
            _eventAggregator.Subscribe<SoftwareFactoryProcessFileRequestMessage>(Handle),
            _eventAggregator.Subscribe<IpcEvents.SoftwareFactoryApproveDeviation>(Handle),
            _eventAggregator.Subscribe<IpcEvents.SoftwareFactoryRevokeDeviationApproval>(Handle),
            _eventAggregator.Subscribe<IpcEvents.SoftwareFactoryUpdateDeviationNotes>(Handle),
        ];
    }


    /// <summary>
    /// This lookup takes the lock, so it cannot overlap Start or ShutDown changing the list. It
    /// returns null when no instance has this context id.
    /// </summary>
    public static SoftwareFactoryProcessManager? GetInstance(string contextId)
    {
        using var _ = Lock.EnterScope();
        return Instances.FirstOrDefault(x => x._contextId == contextId);
    }

    /// <summary>
    /// When no instance has the context id, the null-conditional call makes this method, Restart
    /// and Shutdown do nothing.
    /// </summary>
    public static void Cancel(string contextId)
    {
        using var _ = Lock.EnterScope();
        var instance = Instances.FirstOrDefault(x => x._contextId == contextId);
        instance?.Cancel();
    }

    public static void Restart(string contextId, bool attachDebugger = false)
    {
        using var _ = Lock.EnterScope();
        var instance = Instances.FirstOrDefault(x => x._contextId == contextId);
        instance?.Restart(attachDebugger);
    }

    /// <summary>
    /// ShutDown enters the same lock again on this thread; System.Threading.Lock allows this
    /// because it is reentrant.
    /// </summary>
    public static void Shutdown(string contextId)
    {
        using var _ = Lock.EnterScope();
        var instance = Instances.FirstOrDefault(x => x._contextId == contextId);
        instance?.ShutDown();
    }

    /// <summary>
    /// Each Handle overload turns an agent event into its shared messaging counterpart and sends it
    /// to the child process, copying fields one for one.
    /// </summary>
    private void Handle(SoftwareFactoryProcessFileRequestMessage payload)
    {
        Send(new ReprocessOutputFile(payload.ChangedFilePath));
    }

    private void Handle(IpcEvents.SoftwareFactoryUpdateDeviationNotes payload)
    {
        Send(new UpdateDeviationNotes(correlationId: payload.CorrelationId, notes: payload.Notes));
    }

    private void Handle(IpcEvents.SoftwareFactoryRevokeDeviationApproval payload)
    {
        Send(new RevokeDeviationApproval(correlationId: payload.CorrelationId, notes: payload.Notes));
    }

    private void Handle(IpcEvents.SoftwareFactoryApproveDeviation payload)
    {
        Send(new ApproveDeviation(correlationId: payload.CorrelationId, notes: payload.Notes));
    }

    private void Handle(AcknowledgePromptAttachDebugger payload)
    {
        Send(new Mimedor.SoftwareFactory.SharedMessaging.AcknowledgePromptAttachDebugger());
    }

    private void Handle(ConfirmFileChangesMessage payload)
    {
        // Each confirmation is rebuilt element by element, keeping FileName, PerformChange and
        // IsIgnored; ToList materialises the list before it is sent.
        Send(new Mimedor.SoftwareFactory.SharedMessaging.ConfirmFileChangesMessage(payload.Confirmations
            .Select(x => new Mimedor.SoftwareFactory.SharedMessaging.ChangeConfirmation(x.FileName, x.PerformChange, x.IsIgnored)).ToList()));
    }

    private void Handle(SoftwareFactoryIgnoreChangeMessage payload)
    {
        Send(new IgnoreChangeMessage
        {
            CorrelationId = payload.CorrelationId,
            Path = payload.Path,
            Notes = payload.Notes,
        });
    }

    private void Handle(SoftwareFactoryUnignoreChangeMessage payload)
    {
        Send(new UnignoreChangeMessage
        {
            CorrelationId = payload.CorrelationId,
            Path = payload.Path,
        });
    }

    protected override void Dispatch(IMessage message)
    {
        // The cast to dynamic moves overload resolution to runtime, so the HandleDynamic overload
        // whose parameter matches the message's actual type is chosen, including the overload
        // declared by the base class.
        HandleDynamic((dynamic)message);
    }

    public void HandleDynamic(TaskExecutionStartedMessage message)
    {
        _eventAggregator.Publish(new SoftwareFactoryExecutionStartedMessage());
    }

    public delegate void SoftwareFactoryExecutionStatisticsReceivedHandler(object sender, SoftwareFactoryExecutionStatisticsMessage e);

    public event SoftwareFactoryExecutionStatisticsReceivedHandler? OnStatisticsReceived;

    public void HandleDynamic(SoftwareFactoryExecutionStatisticsMessage message)
    {
        // Exceptions thrown by statistics subscribers are swallowed here, so a failing handler
        // cannot break message dispatch from the process.
        try
        {
            OnStatisticsReceived?.Invoke(this, message);
        }
        catch (Exception e)
        {
            // NO OP
        }
    }

    public void HandleDynamic(FactoryExecutionCompletedMessage message)
    {
        Console.WriteLine("SF Run Complete");
        _eventAggregator.Publish(new SoftwareFactoryExecutionCompletedMessage(message.ExecutionTimeMilliseconds, message.IsSuccessful));
    }

    public event EventHandler<EventArgs>? OnStarted;

    public void Start()
    {
        using (Lock.EnterScope())
        {
            // SingleOrDefault would throw if two entries matched; the rule on Instances prevents
            // that. Replacing an entry shuts down the old process before this one runs.
            var existingInstance = Instances.SingleOrDefault(x => x._contextId == _contextId);
            if (existingInstance != null)
            {
                existingInstance.ShutDown();
                // ShutDown has already removed the old instance, so this Remove finds nothing more
                // to remove.
                Instances.Remove(existingInstance);
            }

            Instances.Add(this);
            // The callback receives an exception from the base class. It logs the exception, shuts
            // this instance down, and then publishes a critical error to the agent.
            Run(e =>
            {
                Console.WriteLine(e.ToString());
                ShutDown();
                _eventAggregator.Publish(new SoftwareFactoryErrorMessage("Critical Error: " + e.Message));
            });
        }

        // OnStarted is raised after the lock is released, so its handlers do not run while other
        // threads are blocked on Instances.
        OnStarted?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A process that has ended (as after a refused licence) is shut down and deregistered, so the
    /// next run of its task starts a new one.
    /// </summary>
    protected override void OnProcessExited()
    {
        using var _ = Lock.EnterScope();
        // This check skips instances that were already shut down or replaced by a newer Start, so
        // ShutDown does not run a second time for them.
        if (Instances.Contains(this))
        {
            ShutDown();
        }
    }

    public void Restart(bool attachDebugger = false)
    {
        Send(new RestartProcessMessage(attachDebugger));
    }

    private void Cancel()
    {
        Send(new CancelProcessMessage());
    }

    public event EventHandler<EventArgs>? OnShutDown;

    public void ShutDown()
    {
        using (Lock.EnterScope())
        {
            // Unsubscribing first stops new agent events from being forwarded to a process that is
            // being stopped.
            _unsubscribes.ForEach(x => x());
            _unsubscribes.Clear();

            Stop();
            OnShutDown?.Invoke(this, EventArgs.Empty);
            Instances.Remove(this);
            // The shutdown-completed event is published after deregistration, so GetInstance no
            // longer finds this instance when subscribers handle that event.
            _eventAggregator.Publish(new SoftwareFactoryShutDownCompletedMessage());

            TemporaryFilesHelper.CleanupInBackgroundThread(null);
        }
    }

    public void HandleDynamic(FileSystemChangeMessage message)
    {
        // A single file change is published as one change together with one deviation. The field
        // mapping is the same as the per-item mapping in the PromptFileChangesMessage handler, so
        // a new field has to be added in both places.
        _eventAggregator.Publish(new SoftwareFactoryFileSystemChange(
            new Events.SoftwareFactoryPromptChangeMessage_FileChange(
                message.Change.CorrelationId,
                message.Change.Id,
                message.Change.FileName,
                message.Change.RelativePath,
                message.Change.PreviousRelativePath,
                message.Change.ChangeType,
                message.Change.IsIgnored,
                message.Change.IsIgnoredNotes,
                message.Change.IsSameAsPreviousRun,
                message.Change.Insertions,
                message.Change.Deletions,
                message.Change.DiffPathLeft,
                message.Change.DiffPathRight,
                message.Change.HasDestructiveChanges
            ),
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

    public void HandleDynamic(PromptFileChangesMessage message)
    {
        Console.WriteLine("Prompt User Changes");
        // Changes and deviations are converted item by item and materialised with ToList, so the
        // published event does not depend on the incoming message's enumerables.
        _eventAggregator.Publish(new SoftwareFactoryPromptChangeMessage(
            message.OutputLocationPath,
            message.TotalManagedFiles,
            message.TotalManagedLines,
            message.TotalManagedCharacters,
            message.ExecutionDurationMs,
            message.Changes.Select(x => new Events.SoftwareFactoryPromptChangeMessage_FileChange(
                x.CorrelationId,
                x.Id,
                x.FileName,
                x.RelativePath,
                x.PreviousRelativePath,
                x.ChangeType,
                x.IsIgnored,
                x.IsIgnoredNotes,
                x.IsSameAsPreviousRun,
                x.Insertions,
                x.Deletions,
                x.DiffPathLeft,
                x.DiffPathRight,
                x.HasDestructiveChanges)).ToList(),
            message.Deviations.Select(x => new Events.SoftwareFactoryPromptChangeMessage_FileDeviation(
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
                notes: x.Notes)).ToList()
            ));
    }

    public void HandleDynamic(PromptAttachDebuggerMessage message)
    {
        Console.WriteLine("Prompt Attach Debugger");
        _eventAggregator.Publish(new SoftwareFactoryPromptAttachDebugger(message.ProcessName, message.ProcessId));
    }

    public void HandleDynamic(TaskStartedMessage message)
    {
        Console.WriteLine($"Task Started: {message.Id} ({message.Message})");
        // Tasks that come from this process always allow sub-tasks.
        _eventAggregator.Publish(new Events.TaskStartedMessage(message.Id, message.Message, message.ParentId, message.TaskCount, allowSubTasks: true));
    }

    public void HandleDynamic(TaskCompletedMessage message)
    {
        Console.WriteLine($"Task Completed: {message.Id}");
        _eventAggregator.Publish(new Events.TaskCompletedMessage(message.Id, message.Message, message.ElapsedMilliseconds, message.IncrementsParentTaskCount));
    }

    public void HandleDynamic(TaskSkippedMessage message)
    {
        Console.WriteLine($"Task Skipped: {message.Message}");
        _eventAggregator.Publish(new Events.TaskSkippedMessage(message.Message, message.ParentId));
    }


    public void HandleDynamic(FriendlyErrorMessage message)
    {
        Console.WriteLine($"Friendly Error Message: {message.Message}");
        // This differs from the plain server error handler only by the final true argument passed
        // to ConsoleOutputMessage.
        _eventAggregator.Publish(new ConsoleOutputMessage("Error", message.Message, message.ParentId, true));
    }

    public void HandleDynamic(ElementErrorMessage message)
    {
        Console.WriteLine($"Element Error Message: {message.Message}");
        _eventAggregator.Publish(new Events.ElementErrorMessage(message.ApplicationId, message.DesignerId, message.ElementId, message.ElementDisplayText, message.Message,
            message.StackTrace));
    }

    public void HandleDynamic(WarningMessage message)
    {
        Console.WriteLine($"Server Warning: {message.Message}");
        _eventAggregator.Publish(new ConsoleOutputMessage("Warning", message.Message, message.ParentId));
    }

    public void HandleDynamic(DebugMessage message)
    {
        Console.WriteLine($"Server Debug: {message.Message}");
        _eventAggregator.Publish(new ConsoleOutputMessage("Debug", message.Message, message.ParentId));
    }

    public void HandleDynamic(InformationMessage message)
    {
        Console.WriteLine($"Server Info: {message.Message}");
        _eventAggregator.Publish(new ConsoleOutputMessage("Information", message.Message, message.ParentId));
    }

    public void HandleDynamic(ErrorMessage message)
    {
        Console.WriteLine($"Server Error: {message.Message}");
        _eventAggregator.Publish(new ConsoleOutputMessage("Error", message.Message, message.ParentId));
    }

    public void HandleDynamic(ExecutionContextRequest message)
    {
        Console.WriteLine("Server : ExecutionContextRequest");
        // Every request is answered with the same response object that was supplied to the
        // constructor.
        Send(_executionContextResponse);
    }

    public override void HandleDynamic(ClientErrorMessage message)
    {
        // The base class handles the client error first; only after that is the error text
        // published to the agent.
        base.HandleDynamic(message);
        _eventAggregator.Publish(new SoftwareFactoryErrorMessage(message.Error));
    }

    public void Dispose()
    {
        // Dispose only suppresses finalization. Unsubscribing, stopping the process and
        // deregistering happen only in ShutDown.
        GC.SuppressFinalize(this);
    }
}
