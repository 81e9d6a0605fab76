/*
 * Event naming an application and one designer within it, with that designer's settings passed as
 * a single string.
 */
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.IpcEvents
{
    public class ApplicationDesignerSettingsChangedMessage : IIpcEvent
    {
        public string ApplicationId { get; set; }
        public string DesignerId { get; set; }
        public string Settings { get; set; }
        public string ContextId { get; set; }
    }
}
