/*
 * Names one dependency of an installed package by package id and version string. Create stores
 * both as given, and the version is not parsed, so any range or format check is left to the code
 * that reads it.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class InstalledPackageDetailsDependencyDTO
    {
        public InstalledPackageDetailsDependencyDTO()
        {
            PackageId = null;
            Version = null;
        }

        [DataMember]
        public string PackageId { get; set; }

        [DataMember]
        public string Version { get; set; }

        public static InstalledPackageDetailsDependencyDTO Create(string packageId, string version)
        {
            return new InstalledPackageDetailsDependencyDTO
            {
                PackageId = packageId,
                Version = version
            };
        }
    }
}
