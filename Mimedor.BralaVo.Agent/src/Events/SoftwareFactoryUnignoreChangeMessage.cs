/*
 * An IIpcEvent naming a path and correlation id within a context.
 */
namespace Mimedor.BralaVo.Agent.Events;

public class SoftwareFactoryUnignoreChangeMessage : IIpcEvent
{
    public string ContextId { get; set; }
    public string CorrelationId { get; set; }
    public string Path { get; set; }
}
