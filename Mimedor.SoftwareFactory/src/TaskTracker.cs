/*
 * Runs named units of work while reporting their start, completion, elapsed time and cancellation
 * to the factory host as messages tagged with a shared context id. Each wrapper turns a thrown
 * error into a form the host can show: friendly and element errors become dedicated error
 * messages, and other failures are logged. Depending on the wrapper and the throw setting, the
 * error is then rethrown inside HandledException, which outer wrappers pass on without reporting
 * again. Cancellation through the supplied token is reported and swallowed, FatalException escapes
 * untouched, and the static settings are shared by every caller in the process.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.Exceptions;
using Mimedor.BralaVo.Common.Exceptions;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.Utils;
using Logging = Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory
{
    public static class TaskTracker
    {
        /// <summary>
        /// Once it is switched off by DoNotThrowExceptions, nothing here turns it back on; the
        /// methods differ in which failures honour it.
        /// </summary>
        private static bool _throwExceptions = true;
        private static string _contextId;

        public static void SetContextId(string contextId)
        {
            // The context id tags every message; a module task host sets it again for each command
            // it runs.
            _contextId = contextId;
        }

        /// <summary>
        /// After this call, StartTask returns its tracker on any caught failure instead of
        /// throwing. StartTaskAsync and StartSubTask still throw for element and general errors and
        /// swallow only friendly ones.
        /// </summary>
        public static void DoNotThrowExceptions()
        {
            _throwExceptions = false;
        }

        public static TrackedTask StartTask(
            string name,
            Action action,
            int? subTaskCount = null,
            CancellationToken ct = default)
        {
            return StartTask(name, _ =>
            {
                action();
            }, subTaskCount, ct);
        }

        /// <summary>
        /// Creating the TrackedTask sends the start message before the action runs. The finally
        /// block completes the task on every exit from the try, including early returns and an
        /// escaping FatalException.
        /// </summary>
        public static TrackedTask StartTask(
            string name,
            Action<TrackedTask> action,
            int? subTaskCount = null,
            CancellationToken ct = default)
        {
            var tracker = new TrackedTask(_contextId, name, subTaskCount: subTaskCount);

            var wasCancelled = false;
            try
            {
                // Checked first, so an already-cancelled token skips the action but still produces
                // start and completed messages.
                ct.ThrowIfCancellationRequested();
                action(tracker);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Only cancellation of this token counts; an OperationCanceledException from
                // another source falls through to the general handler and is wrapped.
                wasCancelled = true;
                Logging.Log.Warning($"This task was cancelled");
            }
            catch (HandledException)
            {
                if (!_throwExceptions)
                {
                    // Returning here still runs the finally block, so the task is completed before
                    // the caller gets it back.
                    return tracker;
                }

                throw;
            }
            catch (FriendlyException ex)
            {
                // Sends the inner exception's details when there is one, otherwise the exception's
                // own text.
                FactoryContext.Instance.Host.Send(new FriendlyErrorMessage(ex.Message, (ex.InnerException ?? ex).ToString()));

                if (!_throwExceptions)
                {
                    return tracker;
                }

                throw new HandledException(ex);
            }
            catch (ElementException ex)
            {
                FactoryContext.Instance.Host.Send(new ElementErrorMessage(ex.ApplicationId, ex.DesignerId, ex.ElementId,
                    ex.ElementDisplayText, ex.Message, (ex.InnerException ?? ex).ToString()));

                if (!_throwExceptions)
                {
                    return tracker;
                }

                throw new HandledException(ex);
            }
            catch (Exception ex) when (!(ex is FatalException))
            {
                // FatalException is filtered out, so it skips this logging and propagates
                // unwrapped.
                Logging.Log.Failure(ex);
                if (!_throwExceptions)
                {
                    return tracker;
                }

                throw new HandledException(ex);
            }
            finally
            {
                tracker.Complete(wasCancelled);
            }
            return tracker;
        }

        /// <summary>
        /// Unlike StartTask, this sends the start message itself and passes no TrackedTask to the
        /// action, and its completion is marked not to increment the parent's task count.
        /// </summary>
        public static async Task StartTaskAsync(string name, Func<Task> action, int? subTaskCount = null, CancellationToken ct = default)
        {
            var taskMessage = new TaskStartedMessage(_contextId, name, subTaskCount);
            FactoryContext.Instance.Host.Send(taskMessage);
            var sw = Stopwatch.StartNew();
            var wasCancelled = false;

            try
            {
                ct.ThrowIfCancellationRequested();
                // The continuation may resume on a pool thread; the code after it uses only
                // locals, statics and the host.
                await action().ConfigureAwait(false);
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
                FactoryContext.Instance.Host.Send(new FriendlyErrorMessage(ex.Message, (ex.InnerException ?? ex).ToString()));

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
                sw.Stop();
                FactoryContext.Instance.Host.Send(new TaskCompletedMessage(taskMessage, sw.ElapsedMilliseconds)
                {
                    IncrementsParentTaskCount = false,
                    WasCancelled = wasCancelled
                });
            }
        }

        public static TReturn StartTask<TReturn>(string name, Func<TReturn> action, int? subTaskCount = null, CancellationToken ct = default)
        {
            return StartTask(name, _ => action(), subTaskCount, ct);
        }

        /// <summary>
        /// The result is captured from the closure. When the token is cancelled or failures are
        /// swallowed, the caller gets default(TReturn), such as null for a reference type or 0 for
        /// int.
        /// </summary>
        public static TReturn StartTask<TReturn>(string name, Func<TrackedTask, TReturn> action, int? subTaskCount = null, CancellationToken ct = default)
        {
            var result = default(TReturn);
            StartTask(name, task =>
            {
                result = action(task);
            }, subTaskCount, ct);
            return result;
        }

        public static async Task<TReturn> StartTaskAsync<TReturn>(string name, Func<Task<TReturn>> action, int? subTaskCount = null, CancellationToken ct = default)
        {
            var result = default(TReturn);
            await StartTaskAsync(name, async () =>
            {
                result = await action();
            }, subTaskCount, ct);
            return result;
        }

        /// <summary>
        /// Same reporting as StartTaskAsync, but synchronous; the completion message leaves
        /// IncrementsParentTaskCount at the message's default.
        /// </summary>
        public static void StartSubTask(string name, Action action, int? subTaskCount = null, CancellationToken ct = default)
        {
            var taskMessage = new TaskStartedMessage(_contextId, name, subTaskCount);
            FactoryContext.Instance.Host.Send(taskMessage);
            var sw = Stopwatch.StartNew();
            var wasCancelled = false;

            try
            {
                ct.ThrowIfCancellationRequested();
                action();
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
                FactoryContext.Instance.Host.Send(new FriendlyErrorMessage(ex.Message, (ex.InnerException ?? ex).ToString()));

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
                sw.Stop();
                FactoryContext.Instance.Host.Send(new TaskCompletedMessage(taskMessage, sw.ElapsedMilliseconds)
                {
                    WasCancelled = wasCancelled
                });
            }
        }
    }
}
