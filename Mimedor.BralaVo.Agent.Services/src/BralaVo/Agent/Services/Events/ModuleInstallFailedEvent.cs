/*
 * A domain event that reports a failed module install for an application, with a message.
 */
using System;
using Mimedor.BralaVo.Common.Publishing;

namespace Mimedor.BralaVo.Agent.Services.Events
{
    public class ModuleInstallFailedEvent : IDomainEvent
    {
        /// <summary>
        /// Because this constructor is private, Create is the only way to build the event; it fills
        /// all four properties at once, and private setters keep them fixed.
        /// </summary>
        private ModuleInstallFailedEvent()
        {
        }

        public static ModuleInstallFailedEvent Create(string applicationId, string moduleId, string version, string message)
        {
            return new ModuleInstallFailedEvent()
            {
                ApplicationId = applicationId,
                ModuleId = moduleId,
                Version = version,
                Message = message
            };
        }

        public string ApplicationId { get; private set; }
        public string ModuleId { get; private set; }
        public string Version { get; private set; }
        public string Message { get; private set; }
    }
}
