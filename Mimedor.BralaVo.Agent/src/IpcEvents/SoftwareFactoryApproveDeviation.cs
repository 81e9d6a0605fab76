/*
 * Event approving the deviation identified by CorrelationId, with notes; ContextId is inherited
 * from IpcEvent.
 */
namespace Mimedor.BralaVo.Agent.IpcEvents;

public class SoftwareFactoryApproveDeviation : IpcEvent
{
    public SoftwareFactoryApproveDeviation(string correlationId, string notes)
    {
        CorrelationId = correlationId;
        Notes = notes;
    }

    public string CorrelationId { get; set; }
    public string Notes { get; set; }
}
