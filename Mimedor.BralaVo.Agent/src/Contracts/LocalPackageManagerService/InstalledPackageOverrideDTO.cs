/*
 * Collects an installed package's override entries in three lists, one each for templates,
 * decorators and factory extensions, all of the same item type. A null list and an empty list are
 * different states here: the constructor leaves all three null, and Create stores whatever lists
 * it is given, by reference.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class InstalledPackageOverrideDTO
    {
        public InstalledPackageOverrideDTO()
        {
            Templates = null;
            Decorators = null;
            FactoryExtensions = null;
        }

        [DataMember]
        public List<InstalledModuleItemOverridesDTO> Templates { get; set; }

        [DataMember]
        public List<InstalledModuleItemOverridesDTO> Decorators { get; set; }

        [DataMember]
        public List<InstalledModuleItemOverridesDTO> FactoryExtensions { get; set; }

        public static InstalledPackageOverrideDTO Create(List<InstalledModuleItemOverridesDTO> templates, List<InstalledModuleItemOverridesDTO> decorators, List<InstalledModuleItemOverridesDTO> factoryExtensions)
        {
            return new InstalledPackageOverrideDTO
            {
                Templates = templates,
                Decorators = decorators,
                FactoryExtensions = factoryExtensions
            };
        }
    }
}
