/*
 * Describes one version of a module: the version string, whether it is compatible with the client,
 * and a minimum license level as text. Only Version is cleared in the constructor; the other
 * string still starts as null and the flag starts false.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class ModuleVersionDTO
    {
        public ModuleVersionDTO()
        {
            Version = null;
        }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public bool IsCompatible { get; set; }

        [DataMember]
        public string MinimumLicenseRequired { get; set; }

        public static ModuleVersionDTO Create(string version, bool isCompatible, string minimumLicenseRequired)
        {
            return new ModuleVersionDTO
            {
                Version = version,
                IsCompatible = isCompatible,
                MinimumLicenseRequired = minimumLicenseRequired
            };
        }
    }
}
