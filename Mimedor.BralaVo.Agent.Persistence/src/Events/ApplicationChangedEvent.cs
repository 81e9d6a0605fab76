/*
 * Domain event carrying the application persistable that changed, stored exactly as passed to the
 * constructor.
 */
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Persistence.Events;

public class ApplicationChangedEvent : IDomainEvent
{
    public ApplicationChangedEvent(ApplicationPersistable application)
    {
        Application = application;
    }

    public ApplicationPersistable Application { get; }
}
