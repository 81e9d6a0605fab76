namespace Mimedor.BralaVo.Common.Publishing;

/// <summary>
/// Marks an event that DomainPublisher hands to every IEventHandler of its type.
/// </summary>
public interface IDomainEvent
{
}
