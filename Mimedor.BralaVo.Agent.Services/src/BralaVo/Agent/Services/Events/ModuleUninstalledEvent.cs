/*
 * A domain event that reports a module removed from an application. Create sets the application
 * and the module configuration, whose private setters keep them fixed afterwards.
 */
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Services.Events
{
    public class ModuleUninstalledEvent : IDomainEvent
    {
        public static ModuleUninstalledEvent Create(
            ApplicationPersistable application,
            ModuleConfigurationPersistable moduleConfiguration)
        {
            return new ModuleUninstalledEvent()
            {
                Application = application,
                ModuleConfiguration = moduleConfiguration
            };
        }

        public ApplicationPersistable Application { get; private set; }
        public ModuleConfigurationPersistable ModuleConfiguration { get; private set; }
    }
}
