/*
 * One entry returned by GetModuleVersionsAsync, with the version, the supported client versions
 * and the minimum license, all as strings.
 */
namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules.GetModuleVersions;

public class ModuleVersionDto
{
    public ModuleVersionDto()
    {
        Version = null!;
        MinimumLicenseRequired = null!;
    }

    public string Version { get; set; }
    /// <summary>
    /// SupportedClientVersions gets no null! in the constructor, yet it is also null until set.
    /// </summary>
    public string SupportedClientVersions { get; set; }
    public string MinimumLicenseRequired { get; set; }

    public static ModuleVersionDto Create(
        string version,
        string supportedClientVersions,
        string minimumLicenseRequired)
    {
        return new ModuleVersionDto
        {
            Version = version,
            SupportedClientVersions = supportedClientVersions,
            MinimumLicenseRequired = minimumLicenseRequired
        };
    }
}
