/*
 * Names a package this one depends on by id and version, plus a flag marking that the dependency
 * needs an update. Create stores all three values as given, and the flag defaults to false.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class PackageDependencyDTO
    {
        public PackageDependencyDTO()
        {
            PackageId = null;
            Version = null;
        }
        [DataMember]
        public string PackageId { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public bool RequiresUpdate { get; set; }

        public static PackageDependencyDTO Create(string packageId, string version, bool requiresUpdate)
        {
            return new PackageDependencyDTO
            {
                PackageId = packageId,
                Version = version,
                RequiresUpdate = requiresUpdate
            };
        }
    }
}
