/*
 * Holds a single package id and version pair as a data contract; ExtractedPackageDetailsDTO
 * gathers a list of these in its Dependencies property.
 */
using System;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    /// <summary>
    /// One dependency of an extracted package, by id and version.
    /// </summary>
    [DataContract]
    public class ExtractedPackageDependencyDTO
    {
        [DataMember]
        public string PackageId { get; set; }
        [DataMember]
        public string Version { get; set; }
        /// <summary>
        /// Both strings are stored as given; nothing here checks for null or empty values or parses
        /// the version.
        /// </summary>
        public static ExtractedPackageDependencyDTO Create(string packageId, string version)
        {
            return new ExtractedPackageDependencyDTO
            {
                PackageId = packageId,
                Version = version
            };
        }
    }
}
