/*
 * Identifies a module by id and version string. Create stores both without checks, and no equality
 * is defined, so two instances with equal values are still different objects.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class ModuleIdentifierDTO
    {
        public ModuleIdentifierDTO()
        {
            Id = null;
            Version = null;
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Version { get; set; }

        public static ModuleIdentifierDTO Create(string id, string version)
        {
            return new ModuleIdentifierDTO
            {
                Id = id,
                Version = version
            };
        }
    }
}
