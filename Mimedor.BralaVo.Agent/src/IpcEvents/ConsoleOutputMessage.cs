/*
 * Event carrying one piece of console output: a category string, the text, an optional task id,
 * and a flag saying whether the text holds markdown. The static helpers fix the category, so
 * callers pick a level by method instead of typing the string.
 */
using System;
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.IpcEvents
{
    public class ConsoleOutputMessage : IIpcEvent
    {
        /// <summary>
        /// ContextId is not a parameter and stays null until the caller sets it.
        /// </summary>
        public ConsoleOutputMessage(
            string category, 
            string message, 
            Guid? taskId = default, 
            bool hasMarkdown = false)
        {
            Category = category;
            Message = message;
            HasMarkdown = hasMarkdown;
            TaskId = taskId;
        }

        /// <summary>
        /// Each helper only supplies the category literal. For example, Warn("done") gives Category
        /// "Warning", TaskId null and HasMarkdown false. Info and Warn write "Information" and
        /// "Warning", not their method names.
        /// </summary>
        public static ConsoleOutputMessage Debug(string message, Guid? taskId = default, bool hasMarkdown = false) => new ConsoleOutputMessage("Debug", message, taskId, hasMarkdown);
        public static ConsoleOutputMessage Info(string message, Guid? taskId = default, bool hasMarkdown = false) => new ConsoleOutputMessage("Information", message, taskId, hasMarkdown);
        public static ConsoleOutputMessage Warn(string message, Guid? taskId = default, bool hasMarkdown = false) => new ConsoleOutputMessage("Warning", message, taskId, hasMarkdown);
        public static ConsoleOutputMessage Error(string message, Guid? taskId = default, bool hasMarkdown = false) => new ConsoleOutputMessage("Error", message, taskId, hasMarkdown);

        public string Category { get; set; }
        public string Message { get; set; }
        public bool HasMarkdown { get; set; }
        public string ContextId { get; set; }
        public Guid? TaskId { get; set; }
    }
}
