/*
 * Groups the override values for one installed module item with its enabled flag, as a data
 * contract built through the static Create factory.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class InstalledModuleItemOverridesDTO
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public bool IsEnabled { get; set; }
        [DataMember]
        public List<InstalledOverrideValueDTO> Overrides { get; set; }
        /// <summary>
        /// Stores the overrides list as passed; a null list stays null.
        /// </summary>
        public static InstalledModuleItemOverridesDTO Create(string id,
            bool isEnabled,
            List<InstalledOverrideValueDTO> overrides)
        {
            return new InstalledModuleItemOverridesDTO
            {
                Id = id,
                IsEnabled = isEnabled,
                Overrides = overrides
            };
        }
    }
}
