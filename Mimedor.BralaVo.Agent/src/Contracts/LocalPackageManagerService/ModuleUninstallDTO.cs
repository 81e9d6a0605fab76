/*
 * Requests the removal of modules named by id in ModuleIds, with two switches: whether to remove
 * their dependencies too, and whether to force the uninstall. Both switches start false.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class ModuleUninstallDTO
    {
        public ModuleUninstallDTO()
        {
            ModuleIds = null;
        }

        /// <summary>
        /// This is null until set, and Create keeps the caller's list by reference.
        /// </summary>
        [DataMember]
        public List<string> ModuleIds { get; set; }

        [DataMember]
        public bool RemoveDependencies { get; set; }

        [DataMember]
        public bool ForceUninstall { get; set; }

        public static ModuleUninstallDTO Create(List<string> moduleIds, bool removeDependencies, bool forceUninstall)
        {
            return new ModuleUninstallDTO
            {
                ModuleIds = moduleIds,
                RemoveDependencies = removeDependencies,
                ForceUninstall = forceUninstall
            };
        }
    }
}
