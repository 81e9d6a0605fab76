/*
 * Domain event carrying a migration failure message. Create is a shorthand, and Message remains
 * publicly settable afterwards.
 */
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Persistence.Events;

public class MigrationFailureEvent : IDomainEvent
{
    public static MigrationFailureEvent Create(string message)
    {
        return new MigrationFailureEvent() {Message = message};
    }
    public string Message { get; set; }
}
