/*
 * Announces a started task by Guid, with an optional parent, an optional task count and a sub-task
 * flag.
 */
using System;

namespace Mimedor.BralaVo.Agent.Events
{
    public class TaskStartedMessage : IIpcEvent
    {
        /// <summary>
        /// Leaves all properties at their defaults so they can be filled through the setters.
        /// </summary>
        public TaskStartedMessage()
        {
        }
        /// <summary>
        /// TaskCount defaults to null and AllowSubTasks to false; ContextId is not set here.
        /// </summary>
        public TaskStartedMessage(
            Guid id,
            string message,
            Guid? parentId,
            int? taskCount = null,
            bool allowSubTasks = false)
        {
            Id = id;
            Message = message;
            ParentId = parentId;
            TaskCount = taskCount;
            AllowSubTasks = allowSubTasks;
        }
        public Guid Id { get; set; }
        public Guid? ParentId { get; set; }
        public string Message { get; set; }
        public int? TaskCount { get; set; }
        public string ContextId { get; set; }
        public bool AllowSubTasks { get; set; }
    }
}
