/*
 * An IIpcEvent naming a path and correlation id, with free-text notes, within a context.
 */
namespace Mimedor.BralaVo.Agent.Events;

public class SoftwareFactoryIgnoreChangeMessage : IIpcEvent
{
    public string ContextId { get; set; }
    public string CorrelationId { get; set; }
    public string Path { get; set; }
    public string Notes { get; set; }
}
