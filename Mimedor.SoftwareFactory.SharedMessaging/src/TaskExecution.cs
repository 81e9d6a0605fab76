/*
 * Four messages track task progress: an empty execution-start marker, plus started, skipped and
 * completed messages linked by a Guid Id and an optional ParentId.
 */
using System;
using System.Xml.Serialization;

namespace Mimedor.SoftwareFactory.SharedMessaging;

[XmlRoot]
public class TaskExecutionStartedMessage : IMessage
{
}

[XmlRoot]
public class TaskStartedMessage : IMessage
{
    public TaskStartedMessage()
    {

    }

    /// <summary>
    /// Gives each started task a new Id, which TaskCompletedMessage copies so the two can be
    /// paired.
    /// </summary>
    public TaskStartedMessage(string contextId, string message, int? taskCount = null, Guid? parentId = null)
    {
        Id = Guid.NewGuid();
        ParentId = parentId;
        Message = message;
        TaskCount = taskCount;
    }

    public Guid Id { get; set; }
    public Guid? ParentId { get; set; }
    public string Message { get; set; }
    public int? TaskCount { get; set; }
}

[XmlRoot]
public class TaskSkippedMessage : IMessage
{
    public TaskSkippedMessage()
    {

    }

    /// <summary>
    /// Like TaskStartedMessage, this draws a fresh Id on each call, but it carries no task count.
    /// </summary>
    public TaskSkippedMessage(string contextId, string message, Guid? parentId = null)
    {
        Id = Guid.NewGuid();
        ParentId = parentId;
        Message = message;
    }

    public Guid Id { get; set; }
    public Guid? ParentId { get; set; }
    public string Message { get; set; }
}

[XmlRoot]
public class TaskCompletedMessage : IMessage
{
    public TaskCompletedMessage()
    {

    }
    /// <summary>
    /// Copies Id and Message from the started message, so both share one Id. The two flags stay
    /// false for the caller to set.
    /// </summary>
    public TaskCompletedMessage(TaskStartedMessage task, long elapsedMilliseconds)
    {
        Id = task.Id;
        Message = task.Message;
        ElapsedMilliseconds = elapsedMilliseconds;
    }

    public Guid Id { get; set; }
    public string Message { get; set; }
    public long ElapsedMilliseconds { get; set; }
    public bool IncrementsParentTaskCount { get; set; }

    public bool WasCancelled { get; set; }
}
