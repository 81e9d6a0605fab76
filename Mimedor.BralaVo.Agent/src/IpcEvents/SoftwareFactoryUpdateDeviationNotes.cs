/*
 * Event carrying notes for the deviation identified by CorrelationId; it has the same shape as the
 * approve and revoke events.
 */
namespace Mimedor.BralaVo.Agent.IpcEvents;

public class SoftwareFactoryUpdateDeviationNotes : IpcEvent
{
    public SoftwareFactoryUpdateDeviationNotes(string correlationId, string notes)
    {
        CorrelationId = correlationId;
        Notes = notes;
    }

    public string CorrelationId { get; set; }
    public string Notes { get; set; }
}
