/*
 * An IIpcEvent carrying only a settable ContextId, with no other data.
 */
namespace Mimedor.BralaVo.Agent.Events;

public class SoftwareFactoryShutDownCompletedMessage : IIpcEvent
{
    public string ContextId { get; set; }
}
