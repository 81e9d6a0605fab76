/*
 * One published version of a module, with whether it is compatible and the minimum license it
 * needs.
 */
namespace Mimedor.BralaVo.Packaging.Api
{
    public class ModuleVersion
    {
        public ModuleVersion(string version, bool isCompatible, string minimumLicenseRequired)
        {
            Version = version;
            IsCompatible = isCompatible;
            MinimumLicenseRequired = minimumLicenseRequired;
        }

        public string Version { get; set; }
        public bool IsCompatible { get; set; }
        public string MinimumLicenseRequired { get; set; }
    }
}
