/*
 * Captures the configuration of one item inside a module for an application. It holds the
 * application, module, item type and item identifiers, whether the item is enabled, and a list of
 * key/value overrides. Create assigns all six DataMember properties from its arguments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;

namespace Mimedor.BralaVo.Agent.Contracts.ModuleConfigurationService
{
    [DataContract]
    public class ModuleItemConfigurationDTO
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
        /// Each entry is a ModuleItemConfigurationOverrideDTO key/value pair; nothing here prevents
        /// duplicate keys.
        /// </summary>
        [DataMember]
        public List<ModuleItemConfigurationOverrideDTO> Overrides { get; set; }
        public static ModuleItemConfigurationDTO Create(string applicationId, string moduleId,
            ModuleItemType itemType, string itemId, bool isEnabled,
            List<ModuleItemConfigurationOverrideDTO> overrides)
        {
            return new ModuleItemConfigurationDTO
            {
                ApplicationId = applicationId,
                ModuleId = moduleId,
                ItemType = itemType,
                ItemId = itemId,
                IsEnabled = isEnabled,
                Overrides = overrides
            };
        }
    }
}
