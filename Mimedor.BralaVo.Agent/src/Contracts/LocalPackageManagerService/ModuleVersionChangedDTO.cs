/*
 * Records that one module moved from one version to another, as plain version strings. It is the
 * element type of UpdatePackagesApplicationResultDto.Modules, and Create takes its arguments in
 * id, from, to order.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class ModuleVersionChangedDTO
    {
        public ModuleVersionChangedDTO()
        {
            Id = null;
            FromVersion = null;
            ToVersion = null;
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string FromVersion { get; set; }

        [DataMember]
        public string ToVersion { get; set; }

        public static ModuleVersionChangedDTO Create(string id, string fromVersion, string toVersion)
        {
            return new ModuleVersionChangedDTO
            {
                Id = id,
                FromVersion = fromVersion,
                ToVersion = toVersion
            };
        }
    }
}
