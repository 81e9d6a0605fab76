/*
 * Domain event marking the start of a bulk module operation, carrying that operation's correlation
 * id.
 */
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Packaging.Events;

public class BulkModuleOperationStartedEvent : IDomainEvent
{
    public BulkModuleOperationStartedEvent(string correlationId)
    {
        CorrelationId = correlationId;
    }

    public string CorrelationId { get; set; }
}
