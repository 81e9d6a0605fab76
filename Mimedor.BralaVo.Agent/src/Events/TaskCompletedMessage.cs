/*
 * Reports that the task with the given Guid finished, with its message, elapsed milliseconds and
 * an IncrementsParentTaskCount flag. The constructor sets everything except ContextId.
 */
using System;

namespace Mimedor.BralaVo.Agent.Events;

public class TaskCompletedMessage : IIpcEvent
{
    public TaskCompletedMessage(Guid id, string message, long elapsedMilliseconds, bool incrementsParentTaskCount)
    {
        Id = id;
        Message = message;
        ElapsedMilliseconds = elapsedMilliseconds;
        IncrementsParentTaskCount = incrementsParentTaskCount;
    }
    public string ContextId { get; set; }
    public Guid Id { get; set; }
    public string Message { get; set; }
    public long ElapsedMilliseconds { get; set; }
    public bool IncrementsParentTaskCount { get; set; }
}
