/*
 * Reports work as started and completed events on the event aggregator, pairing each pair through
 * a new Guid and timing the work with a stopwatch. Top-level tasks log failures and can rethrow
 * them wrapped in HandledException; sub-tasks log and swallow them. Synchronous overloads wrap an
 * Action in a Func<Task> and block on the async path.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Events;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Common.Exceptions;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Agent.Utils
{
    public partial class TaskTracker : ITaskTracker
    {
        public TaskTracker(IEventAggregator eventAggregator, ISolutionContext solutionContext)
        {
            _eventAggregator = eventAggregator;
            _solutionContext = solutionContext;
        }

        public void StartTask(string name, Action action, int? subTaskCount = null, string onCompletionMessage = null, bool incrementsParentTaskCount = false, bool throwException = false)
        {
            // Blocks with Wait, so when throwException is true the caller gets the
            // HandledException inside an AggregateException.
            StartTask(name, () =>
            {
                action();
                return Task.CompletedTask;
            }, subTaskCount, onCompletionMessage, incrementsParentTaskCount, throwException).Wait();
        }

        public async Task StartTask(string name, Func<Task> action, int? subTaskCount = null, string onCompletionMessage = null, bool incrementsParentTaskCount = false, bool throwException = false)
        {
            var taskMessage = new TaskStartedMessage(Guid.NewGuid(), name, null, subTaskCount, true);
            _eventAggregator.Publish(taskMessage);
            var sw = Stopwatch.StartNew();
            try
            {
                await action();
            }
            catch (HandledException)
            {
                // An already-handled exception is not logged again and is rethrown unchanged only
                // when throwException is true.
                if (throwException)
                {
                    throw;
                }
            }
            catch (Exception e)
            {
                // Wrapping in HandledException lets enclosing trackers skip logging this failure a
                // second time.
                Log.Failure(e);
                if (throwException)
                {
                    throw new HandledException(e);
                }
            }
            finally
            {
                // Runs on success and failure alike, so every started event gets a completion; a
                // null onCompletionMessage falls back to the started message's text.
                sw.Stop();
                _eventAggregator.Publish(new TaskCompletedMessage(taskMessage.Id, onCompletionMessage ?? taskMessage.Message, sw.ElapsedMilliseconds, incrementsParentTaskCount));
            }
        }

        public void StartSubTask(string name, Action action, int? subTaskCount = null, string onCompletionMessage = null)
        {
            // The fixed string becomes a lambda so both sync overloads share one async path.
            StartSubTaskAsync(name, () =>
            {
                action();
                return Task.CompletedTask;
            }, () => { return onCompletionMessage; }, subTaskCount).Wait();
        }

        public void StartSubTask(string name, Action action, Func<string> onCompletionMessageFunc)
        {
            // The completion text is computed only after the action ends, so it can reflect the
            // action's outcome.
            StartSubTaskAsync(name, () =>
            {
                action();
                return Task.CompletedTask;
            }, onCompletionMessageFunc).Wait();
        }

        public async Task StartSubTaskAsync(string name, Func<Task> action, Func<string> onCompletionMessageFunc = null, int? subTaskCount = null)
        {
            var taskMessage = new TaskStartedMessage(Guid.NewGuid(), name, null, subTaskCount, true);
            _eventAggregator.Publish(taskMessage);

            var sw = Stopwatch.StartNew();
            try
            {
                await action();
            }
            catch (HandledException)
            {
                // Already handled - ignore
            }
            catch (Exception e)
            {
                // Sub-task failures are never rethrown, so a failing sub-task does not stop its
                // caller.
                Log.Failure(e);
            }
            finally
            {
                sw.Stop();
                // A null delegate or a null result falls back to the started text, and the last
                // argument is always true here.
                _eventAggregator.Publish(new TaskCompletedMessage(taskMessage.Id, onCompletionMessageFunc?.Invoke() ?? taskMessage.Message, sw.ElapsedMilliseconds, true));
            }
        }

        public void SkipTask(string name)
        {
            // Dereferences _solutionContext.Application, so an application must be set.
            _eventAggregator.Publish(new TaskSkippedMessage(_solutionContext.Application.Id, null));
        }
    }
}
