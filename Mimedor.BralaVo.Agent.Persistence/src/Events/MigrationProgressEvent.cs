/*
 * Domain event carrying a migration progress message. Create is a shorthand, and Message remains
 * publicly settable afterwards.
 */
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Persistence.Events;

public class MigrationProgressEvent : IDomainEvent
{
    public static MigrationProgressEvent Create(string message)
    {
        return new MigrationProgressEvent() { Message = message };
    }
    public string Message { get; set; }
}
