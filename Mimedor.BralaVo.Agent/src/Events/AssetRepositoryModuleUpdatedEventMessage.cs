/*
 * Event reporting that a module changed in an asset repository. It carries the module's id and
 * version, the repository, and the ids of the applications involved. It can be built empty and
 * filled through setters, or filled at once by the four-argument constructor.
 */
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.Events
{
    public class AssetRepositoryModuleUpdatedEventMessage : IIpcEvent
    {
        public AssetRepositoryModuleUpdatedEventMessage()
        {
        }

        /// <summary>
        /// Neither constructor sets ContextId, so the sender assigns it after construction.
        /// </summary>
        public AssetRepositoryModuleUpdatedEventMessage(
            string[] applicationIds,
            string moduleId,
            string moduleVersion,
            string repository)
        {
            ApplicationIds = applicationIds;
            ModuleId = moduleId;
            ModuleVersion = moduleVersion;
            Repository = repository;
        }

        public string[] ApplicationIds { get; set; }
        public string ModuleId { get; set; }
        public string ModuleVersion { get; set; }
        /// <summary>
        /// Repository is set by the four-argument constructor or, on the parameterless path,
        /// through its setter.
        /// </summary>
        public string Repository { get; set; }
        public string ContextId { get; set; }
    }
}
