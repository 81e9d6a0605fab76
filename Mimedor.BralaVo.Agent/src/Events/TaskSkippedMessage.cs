/*
 * Reports that a task was skipped, with an optional parent task id.
 */
using System;

namespace Mimedor.BralaVo.Agent.Events;

public class TaskSkippedMessage : IIpcEvent
{
    public TaskSkippedMessage(
        string message,
        Guid? parentId = default)
    {
        // Gives each instance a fresh Guid, so two skips with the same message stay distinct;
        // ParentId defaults to null.
        Id = Guid.NewGuid();
        Message = message;
        ParentId = parentId;
    }
    public Guid Id { get; set; }
    public string Message { get; set; }
    public Guid? ParentId { get; set; }
    public string ContextId { get; set; }
}
