/*
 * One module in a module search page: id, summary, authors, icon URL, version, supported client
 * versions and minimum license, all as strings.
 */
namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules.ModulesSearch;

public class ModuleSearchResultDto
{
    public ModuleSearchResultDto()
    {
        // Five properties get null!. Summary and SupportedClientVersions are left out but are
        // equally null until assigned.
        Id = null!;
        Authors = null!;
        IconUrl = null!;
        Version = null!;
        MinimumLicenseRequired = null!;
    }

    public string Id { get; set; }
    public string Summary { get; set; }
    public string Authors { get; set; }
    public string IconUrl { get; set; }
    public string Version { get; set; }
    public string SupportedClientVersions { get; set; }
    public string MinimumLicenseRequired { get; set; }

    /// <summary>
    /// Create copies seven strings by position, so callers must keep the declared order. Two
    /// swapped strings still compile.
    /// </summary>
    public static ModuleSearchResultDto Create(
        string id,
        string summary,
        string authors,
        string iconUrl,
        string version,
        string supportedClientVersions,
        string minimumLicenseRequired)
    {
        return new ModuleSearchResultDto
        {
            Id = id,
            Summary = summary,
            Authors = authors,
            IconUrl = iconUrl,
            Version = version,
            SupportedClientVersions = supportedClientVersions,
            MinimumLicenseRequired = minimumLicenseRequired
        };
    }
}
