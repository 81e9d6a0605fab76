/*
 * Event reporting one designer's error and warning state within an application; the two flags are
 * independent, so both can be true.
 */
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.IpcEvents;

public class DesignerErrorStatusChangedEvent : IIpcEvent
{
    public string ContextId { get; set; }
    public string ApplicationId { get; set; }
    public string DesignerId { get; set; }
    public bool HasErrors { get; set; }
    public bool HasWarnings { get; set; }
}
