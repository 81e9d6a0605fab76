/*
 * Wraps work in task-tracker entries and works out whether each tracked task counts toward its
 * parent. A stack records, for each running tracked task, whether it declared a sub-task count. A
 * nested call peeks that stack to set incrementsParentTaskCount. The two void-style overloads wrap
 * their actions to return 0 and delegate to the generic ones.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Utils
{
    public class ModuleInstallationLogger : IModuleInstallationLogger
    {
        private readonly ITaskTracker _taskTracker;

        /// <summary>
        /// Shared by every call on this instance; each push is popped in a finally block so the
        /// stack stays balanced when an action throws.
        /// </summary>
        private Stack<bool> countableTaskStack = new();

        public ModuleInstallationLogger(ITaskTracker taskTracker)
        {
            _taskTracker = taskTracker;
        }

        public void TrackTask(string inProgressMessage, string onCompletedMessage, Action action)
        {
            // Passes no sub-task count, so tasks nested in this action never increment it.
            TrackTask(inProgressMessage, onCompletedMessage, () =>
            {
                try
                {
                    countableTaskStack.Push(false);
                    action();
                    return 0;
                }
                finally { countableTaskStack.Pop(); }
            });
        }

        public async Task TrackTask(string inProgressMessage, string onCompletedMessage, Func<Task> action, int? subTaskCount = null)
        {
            await TrackTask(inProgressMessage, onCompletedMessage, async () =>
            {
                try
                {
                    countableTaskStack.Push(subTaskCount.HasValue);
                    await action();
                    return 0;
                }
                finally { countableTaskStack.Pop(); }
            }, subTaskCount);
        }

        /// <summary>
        /// The TryPeek argument is evaluated before StartTask runs the lambda, so it reads the
        /// enclosing task's entry rather than this one's, and an empty stack gives false. Example:
        /// inside a task started with subTaskCount 3, a nested call passes true.
        /// </summary>
        public TResult TrackTask<TResult>(string inProgressMessage, string onCompletedMessage, Func<TResult> action,
            int? subTaskCount = null)
        {
            var result = default(TResult);
            _taskTracker.StartTask(inProgressMessage, () =>
            {
                try
                {
                    countableTaskStack.Push(subTaskCount.HasValue);
                    result = action();
                }
                finally { countableTaskStack.Pop(); }
            }, subTaskCount, onCompletedMessage, incrementsParentTaskCount: countableTaskStack.TryPeek(out var isCountable) && isCountable);

            return result;
        }

        public async Task<TResult> TrackTask<TResult>(string inProgressMessage, string onCompletedMessage, Func<Task<TResult>> action, int? subTaskCount = null)
        {
            TResult result = default;
            await _taskTracker.StartTask(inProgressMessage, async () =>
            {
                try
                {
                    countableTaskStack.Push(subTaskCount.HasValue);
                    result = await action();
                }
                finally { countableTaskStack.Pop(); }
            }, subTaskCount, onCompletedMessage, incrementsParentTaskCount: countableTaskStack.TryPeek(out var isCountable) && isCountable);

            return result;
        }
    }
}
