/*
 * Base class supplying ContextId, so subclasses declare only their own payload.
 */
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.IpcEvents;

public abstract class IpcEvent : IIpcEvent
{
    public string ContextId { get; set; }
}
