/*
 * Domain event marking the end of a bulk module operation, carrying that operation's correlation
 * id.
 */
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Packaging.Events;

public class BulkModuleOperationFinishedEvent : IDomainEvent
{
    public BulkModuleOperationFinishedEvent(string correlationId)
    {
        CorrelationId = correlationId;
    }

    public string CorrelationId { get; set; }
}
