using System;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Agent.Services.Api
{
    /// <summary>
    /// Runs named units of work and reports their progress. The generic defaults below wrap the
    /// non-generic overloads, so implementers only write those.
    /// </summary>
    public interface ITaskTracker
    {
        /// <summary>
        /// Start the task with the specified <param name="name"></param> and execute the specified action.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="action"></param>
        /// <param name="subTaskCount">Number of tasks will be shown as progress</param>
        /// <param name="onCompletionMessage">your completion message that be shown after task done</param>
        /// <param name="incrementsParentTaskCount"></param>
        /// <param name="throwException"></param>
        void StartTask(string name, Action action, int? subTaskCount = null, string? onCompletionMessage = null, bool incrementsParentTaskCount = false, bool throwException = false);
        /// <summary>
        /// Start the task with the specified <param name="name"></param> and execute the specified action.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="action"></param>
        /// <param name="subTaskCount">Number of tasks will be shown as progress</param>
        /// <param name="onCompletionMessage">your completion message that be shown after task done</param>
        /// <param name="incrementsParentTaskCount"></param>
        /// <param name="throwException"></param>
        Task StartTask(string name, Func<Task> action, int? subTaskCount = null, string? onCompletionMessage = null, bool incrementsParentTaskCount = false, bool throwException = false);
        /// <summary>
        /// Start subtask with the specified <param name="name"></param> and execute the specified action.
        /// </summary>
        /// <param name="name">task name</param>
        /// <param name="action">action to execute</param>
        /// <param name="subTaskCount">Number of subTasks will be shown as progress</param>
        /// <param name="onCompletionMessage">your completion message that be shown after task done</param>
        void StartSubTask(string name, Action action, int? subTaskCount = null, string? onCompletionMessage = null);

        /// <summary>
        /// Start subtask with the specified <param name="name"></param> and execute the specified action.
        /// </summary>
        /// <param name="name">task name</param>
        /// <param name="action">action to execute</param> 
        /// <param name="onCompletionMessage">your completion message that be shown after task done</param>
        void StartSubTask(string name, Action action, Func<string> onCompletionMessage);
        /// <summary>
        /// Start subtask with the specified <param name="name"></param> and execute the specified action.
        /// </summary>
        /// <param name="name">task name</param>
        /// <param name="action">action to execute</param>
        /// <param name="subTaskCount">Number of subTasks will be shown as progress</param>
        /// <param name="onCompletionMessage">your completion message that be shown after task done</param>
        Task StartSubTaskAsync(string name, Func<Task> action, Func<string>? onCompletionMessage = null, int? subTaskCount = null);
        /// <summary>
        /// Records a task by name without running any work.
        /// </summary>
        void SkipTask(string name);

        /// <summary>
        /// Captures the result in a closure. If the underlying call swallows an exception, which is
        /// allowed when throwException is false, the default of TResult is returned.
        /// </summary>
        TResult StartTask<TResult>(string name, Func<TResult> func, int? subTaskCount = null, string? onCompletionMessage = null, bool incrementsParentTaskCount = false, bool throwException = false)
        {
            TResult result = default;
            StartTask(name, () => { result = func(); }, subTaskCount, onCompletionMessage, incrementsParentTaskCount, throwException);
            return result;
        }
        /// <summary>
        /// Async form of the capture. The result is read only after the wrapped task has finished.
        /// </summary>
        async Task<TResult> StartTask<TResult>(string name, Func<Task<TResult>> func, int? subTaskCount = null, string onCompletionMessage = null, bool incrementsParentTaskCount = false, bool throwException = false)
        {
            TResult result = default;
            await StartTask(name, async () => { result = await func(); }, subTaskCount, onCompletionMessage, incrementsParentTaskCount, throwException);
            return result;
        }

        /// <summary>
        /// Sub-task form of the capture. It returns default if the func never ran to completion.
        /// </summary>
        TResult StartSubTask<TResult>(string name, Func<TResult> func, int? subTaskCount = null, string? onCompletionMessage = null)
        {
            TResult result = default;
            StartSubTask(name, () => { result = func(); }, subTaskCount, onCompletionMessage);
            return result;
        }

        /// <summary>
        /// The completion message is passed as a factory, so it can describe state as it is once
        /// the work ends.
        /// </summary>
        TResult StartSubTask<TResult>(string name, Func<TResult> func, Func<string> onCompletionMessage)
        {
            TResult result = default;
            StartSubTask(name, () => { result = func(); }, onCompletionMessage);
            return result;
        }

        /// <summary>
        /// The argument order matches the non-generic StartSubTaskAsync, with the message before
        /// the count.
        /// </summary>
        async Task<TResult> StartSubTaskAsync<TResult>(string name, Func<Task<TResult>> func, Func<string>? onCompletionMessage = null, int? subTaskCount = null)
        {
            TResult result = default;
            await StartSubTaskAsync(name, async () => { result = await func(); }, onCompletionMessage, subTaskCount);
            return result;
        }
    }
}
