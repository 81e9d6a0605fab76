/*
 * An IIpcEvent whose only data is its settable ContextId.
 */
namespace Mimedor.BralaVo.Agent.Events;

public class SoftwareFactoryExecutionStartedMessage : IIpcEvent
{
    public SoftwareFactoryExecutionStartedMessage()
    {
    }

    public string ContextId { get; set; }
}
