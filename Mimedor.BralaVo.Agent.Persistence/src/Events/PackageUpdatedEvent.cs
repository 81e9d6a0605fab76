/*
 * Domain event carrying the package persistable that was updated, stored as passed to the
 * constructor.
 */
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Persistence.Events;

public class PackageUpdatedEvent : IDomainEvent
{
    public PackageUpdatedEvent(
        PackageModelPersistable package)
    {
        Package = package;
    }

    public PackageModelPersistable Package { get; }
}
