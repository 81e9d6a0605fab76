/*
 * Names one dependency of a package version by identifier and version string. It is the element
 * type of PackageVersionDetailsDTO.Dependencies, and Create stores both values without checks.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class PackageVersionDetailsDependencyDTO
    {
        public PackageVersionDetailsDependencyDTO()
        {
            Identifier = null;
            Version = null;
        }
        [DataMember]
        public string Identifier { get; set; }

        [DataMember]
        public string Version { get; set; }

        public static PackageVersionDetailsDependencyDTO Create(string identifier, string version)
        {
            return new PackageVersionDetailsDependencyDTO
            {
                Identifier = identifier,
                Version = version
            };
        }
    }
}
