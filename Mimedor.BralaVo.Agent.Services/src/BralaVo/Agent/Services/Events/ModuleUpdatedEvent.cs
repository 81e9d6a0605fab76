/*
 * A domain event that reports a module moving from one configuration to another within an
 * application, with the install settings used.
 */
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Services.Events;

public class ModuleUpdatedEvent : IDomainEvent
{
    /// <summary>
    /// Argument order matters: moduleConfiguration becomes UpdateToModule, the new state, and
    /// previousModule becomes UpdateFromModule, the old one.
    /// </summary>
    public static ModuleUpdatedEvent Create(
        ApplicationPersistable application,
        ModuleConfigurationPersistable moduleConfiguration,
        ModuleConfigurationPersistable previousModule,
        ModuleInstallationSettings settings)
    {
        return new ModuleUpdatedEvent()
        {
            Application = application,
            UpdateToModule = moduleConfiguration,
            UpdateFromModule = previousModule,
            Settings = settings
        };
    }

    public ApplicationPersistable Application { get; private set; }
    public ModuleConfigurationPersistable UpdateToModule { get; private set; }
    public ModuleConfigurationPersistable UpdateFromModule { get; private set; }
    /// <summary>
    /// Settings has a public setter, unlike the other properties, so it can be replaced after
    /// Create.
    /// </summary>
    public ModuleInstallationSettings Settings { get; set; }
}
