/*
 * Domain event naming an application and one of its designers, with the designer settings that
 * changed. The constructor sets all three values once, and the properties only read them.
 */
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Persistence.Events;

public class ApplicationDesignerSettingsChangedEvent : IDomainEvent
{
    public ApplicationDesignerSettingsChangedEvent(
        string applicationId, 
        string designerId, 
        DesignerSettingsPersistable settings)
    {
        ApplicationId = applicationId;
        DesignerId = designerId;
        Settings = settings;
    }

    public string ApplicationId { get; }
    public string DesignerId { get; }
    public DesignerSettingsPersistable Settings { get; }
}
