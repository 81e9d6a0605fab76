/*
 * Domain event pairing a package persistable with the reference removed from it. Both values are
 * set once in the constructor.
 */
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Persistence.Events;

public class PackageReferenceRemovedEvent : IDomainEvent
{
    public PackageReferenceRemovedEvent(
        PackageModelPersistable package,
        PackageReferenceModel reference)
    {
        Package = package;
        Reference = reference;
    }

    public PackageModelPersistable Package { get; }
    public PackageReferenceModel Reference { get; }
}
