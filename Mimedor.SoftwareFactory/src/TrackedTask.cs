/*
 * Represents one reported task. Constructing it starts a stopwatch and announces the task to the
 * factory host, and Complete sends the matching completion with the elapsed milliseconds.
 * Sub-tasks are new instances whose start message carries this task's message id as parent, so the
 * host can nest them, and the Log property routes log lines to the same id. Failures in a sub-task
 * are reported and wrapped in HandledException much as TaskTracker does.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Mimedor.Engine;
using Mimedor.Exceptions;
using Mimedor.BralaVo.Common.Exceptions;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.Utils;
using Logging = Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory;

public class TrackedTask
{
    private readonly string _contextId;
    /// <summary>
    /// Its Id is the parent id for sub-tasks, log lines and skip messages, and the completion
    /// message refers back to it.
    /// </summary>
    private readonly TaskStartedMessage _taskMessage;
    private readonly Stopwatch _sw;
    private readonly bool _throwExceptions = true;

    public TrackedTask(string contextId, string message, Guid? parentId = null, int? subTaskCount = null)
    {
        _contextId = contextId;
        _sw = Stopwatch.StartNew();
        _taskMessage = new TaskStartedMessage(contextId, message, subTaskCount, parentId);
        FactoryContext.Instance.Host.Send(_taskMessage);
        // The logger is keyed to this task's message id, so every line it writes is attached to
        // this task.
        Log = new TrackedTaskLogger(_taskMessage.Id, FactoryContext.Instance.Host);
    }

    public ITracing Log { get; }

    /// <summary>
    /// Each call sends a completion marked to increment the parent's count; the wrappers in this
    /// code call it once, from a finally block.
    /// </summary>
    public void Complete(bool wasCancelled = false)
    {
        _sw.Stop();
        FactoryContext.Instance.Host.Send(new TaskCompletedMessage(_taskMessage, _sw.ElapsedMilliseconds)
        {
            IncrementsParentTaskCount = true,
            WasCancelled = wasCancelled
        });
    }

    public void StartSubTask(string message, Action action, int? subTaskCount = null, CancellationToken ct = default)
    {
        StartSubTask(message, _ => action(), subTaskCount, ct);
    }

    public void StartSubTask(string message, Action<TrackedTask> action, int? subTaskCount = null,
        CancellationToken ct = default)
    {
        // The child is created and announced before the action runs, with this task's message id
        // as its parent.
        var subTask = new TrackedTask(_contextId, message, _taskMessage.Id, subTaskCount: subTaskCount);

        var wasCancelled = false;
        try
        {
            ct.ThrowIfCancellationRequested();
            action(subTask);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            wasCancelled = true;
            Logging.Log.Warning($"This task was cancelled");
        }
        catch (HandledException)
        {
            throw;
        }
        catch (FriendlyException ex)
        {
            FactoryContext.Instance.Host.Send(
                new FriendlyErrorMessage(ex.Message, (ex.InnerException ?? ex).ToString()));

            if (!_throwExceptions)
            {
                return;
            }

            throw new HandledException(ex);
        }
        catch (ElementException ex)
        {
            FactoryContext.Instance.Host.Send(new ElementErrorMessage(ex.ApplicationId, ex.DesignerId, ex.ElementId,
                ex.ElementDisplayText, ex.Message, (ex.InnerException ?? ex).ToString()));
            throw new HandledException(ex);
        }
        catch (Exception ex) when (!(ex is FatalException))
        {
            Logging.Log.Failure(ex);
            throw new HandledException(ex);
        }
        finally
        {
            // Completes the child on every exit, including rethrows, so the host can close it.
            subTask.Complete(wasCancelled);
        }
    }

    /// <summary>
    /// Returns default(TReturn) if the token was cancelled, because the action never assigned the
    /// result.
    /// </summary>
    public TReturn StartSubTask<TReturn>(string message, Func<TReturn> action, int? subTaskCount = null, CancellationToken ct = default)
    {
        var result = default(TReturn);
        StartSubTask(message, () =>
        {
            result = action();
        }, subTaskCount, ct);
        return result;
    }

    /// <summary>
    /// Sends only a skipped message, parented to this task, with no start or completion pair.
    /// </summary>
    public void SkipTask(string message)
    {
        FactoryContext.Instance.Host.Send(new TaskSkippedMessage(_contextId, message, _taskMessage.Id));
    }
}
