using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Persistence.Events;

/// <summary>
/// An event that is invoked when module settings are updated.
/// </summary>
public class ModuleSettingsUpdatedEvent : IDomainEvent
{
    /// <summary>
    /// Only the module id names what changed; the setting values are not carried, only their
    /// application.
    /// </summary>
    public static ModuleSettingsUpdatedEvent Create(ApplicationPersistable application, string moduleId)
    {
        return new ModuleSettingsUpdatedEvent
        {
            Application = application,
            ModuleId = moduleId
        };
    }

    public ApplicationPersistable Application { get; private set; }
    public string ModuleId { get; private set; }
}
