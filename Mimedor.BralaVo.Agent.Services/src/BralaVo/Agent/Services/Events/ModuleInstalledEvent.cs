/*
 * A domain event that reports a module installed into an application, carrying the persisted
 * application, the module configuration and the install settings, all filled in one step by
 * Create.
 */
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Services.Events
{
    public class ModuleInstalledEvent : IDomainEvent
    {
        public static ModuleInstalledEvent Create(
            ApplicationPersistable application,
            ModuleConfigurationPersistable moduleConfiguration,
            ModuleInstallationSettings settings)
        {
            return new ModuleInstalledEvent()
            {
                Application = application,
                ModuleConfiguration = moduleConfiguration,
                Settings = settings
            };
        }

        public ApplicationPersistable Application { get; private set; }
        public ModuleConfigurationPersistable ModuleConfiguration { get; private set; }

        /// <summary>
        /// Unlike the other two properties, Settings has a public setter, so any holder of the
        /// event can replace it after Create.
        /// </summary>
        public ModuleInstallationSettings Settings { get; set; }
    }
}
