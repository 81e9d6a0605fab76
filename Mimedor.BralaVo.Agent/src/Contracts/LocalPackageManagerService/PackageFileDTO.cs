/*
 * Carries a package file in memory as raw bytes, together with its file name and version string.
 * Create keeps the byte array by reference, so any later change the caller makes to the array
 * shows up in the DTO.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class PackageFileDTO
    {
        public PackageFileDTO()
        {
            File = null;
            FileName = null;
            Version = null;
        }

        [DataMember]
        public byte[] File { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string Version { get; set; }

        public static PackageFileDTO Create(byte[] file, string fileName, string version)
        {
            return new PackageFileDTO
            {
                File = file,
                FileName = fileName,
                Version = version
            };
        }
    }
}
