/*
 * Carries a request to switch one module item on or off for an application, identified by
 * application, module, item type and item id. It repeats the identifying fields of
 * ModuleItemConfigurationDTO but has no overrides list.
 */
using System;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;



namespace Mimedor.BralaVo.Agent.Contracts.ModuleConfigurationService
{
    [DataContract]
    public class ModuleItemToggleEnabledDTO
    {
        [DataMember]
        public string ApplicationId { get; set; }
        [DataMember]
        public string ModuleId { get; set; }
        [DataMember]
        public ModuleItemType ItemType { get; set; }
        [DataMember]
        public string ItemId { get; set; }
        [DataMember]
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Sets all five properties in declaration order.
        /// </summary>
        public static ModuleItemToggleEnabledDTO Create(string applicationId, string moduleId, ModuleItemType itemType, string itemId, bool isEnabled)
        {
            return new ModuleItemToggleEnabledDTO
            {
                ApplicationId = applicationId,
                ModuleId = moduleId,
                ItemType = itemType,
                ItemId = itemId,
                IsEnabled = isEnabled
            };
        }
    }
}
