/*
 * Progress-reporting callbacks that run an action as a named task, with an optional expected
 * subtask count and completion message.
 */
using System;

namespace Mimedor.BralaVo.Packaging.Services.Modules
{
    public delegate void StartSubTask(string name, Action action, int? subTaskCount = null, string onCompletionMessage = null);

    public delegate void StartTask(string name, Action action, int? subTaskCount = null, string onCompletionMessage = null, bool incrementsParentTaskCount = false, bool throwException = false);
}
