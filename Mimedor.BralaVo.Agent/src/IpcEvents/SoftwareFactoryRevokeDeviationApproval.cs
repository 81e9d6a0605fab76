/*
 * Event revoking approval of the deviation identified by CorrelationId, with notes; ContextId
 * comes from IpcEvent.
 */
namespace Mimedor.BralaVo.Agent.IpcEvents;

public class SoftwareFactoryRevokeDeviationApproval : IpcEvent
{
    public SoftwareFactoryRevokeDeviationApproval(string correlationId, string notes)
    {
        CorrelationId = correlationId;
        Notes = notes;
    }

    public string CorrelationId { get; set; }
    public string Notes { get; set; }
}
