using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Events;

namespace Mimedor.BralaVo.Agent.Events
{
    public class AssetRepositoryModuleUpdatedEventMessage : IIpcEvent
    {
        /// <summary>
        /// Parameterless constructor for serializers that build the object before setting its
        /// members.
        /// </summary>
        public AssetRepositoryModuleUpdatedEventMessage()
        {
        }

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
        /// Repository has no setter, so only the four-argument constructor sets it; the
        /// parameterless path leaves it null.
        /// </summary>
        public string Repository { get; }
        public string ContextId { get; set; }
    }
}
