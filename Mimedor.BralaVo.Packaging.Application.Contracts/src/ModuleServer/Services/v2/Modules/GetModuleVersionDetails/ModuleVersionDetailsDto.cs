/*
 * Details of one module version, as returned by GetModuleVersionDetailsAsync: identity,
 * descriptive text, publish date, authors, tags, supported client versions, dependencies, release
 * notes and a minimum license. Create copies each argument to the property of the same name.
 */
using System;
using System.Collections.Generic;

namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules.GetModuleVersionDetails;

public class ModuleVersionDetailsDto
{
    public ModuleVersionDetailsDto()
    {
        Identifier = null!;
        Version = null!;
        Authors = null!;
        Dependencies = null!;
        ReleaseNotes = null!;
        MinimumLicenseRequired = null!;
    }

    public string Identifier { get; set; }
    public string Version { get; set; }
    public string Description { get; set; }
    public string IconUrl { get; set; }
    /// <summary>
    /// PublishedDate is a DateTime value type, so an unset instance holds DateTime.MinValue, not
    /// null.
    /// </summary>
    public DateTime PublishedDate { get; set; }
    public string Authors { get; set; }
    public string ProjectUrl { get; set; }
    /// <summary>
    /// Tags and Authors are single strings, not lists; no splitting happens here.
    /// </summary>
    public string Tags { get; set; }
    public string SupportedClientVersions { get; set; }
    /// <summary>
    /// Dependencies starts null rather than empty, and Create stores the given list reference.
    /// </summary>
    public List<ModuleModuleDependencyDto> Dependencies { get; set; }
    public string ReleaseNotes { get; set; }
    public string MinimumLicenseRequired { get; set; }

    public static ModuleVersionDetailsDto Create(
        string identifier,
        string version,
        string description,
        string iconUrl,
        DateTime publishedDate,
        string authors,
        string projectUrl,
        string tags,
        string supportedClientVersions,
        List<ModuleModuleDependencyDto> dependencies,
        string releaseNotes,
        string minimumLicenseRequired)
    {
        return new ModuleVersionDetailsDto
        {
            Identifier = identifier,
            Version = version,
            Description = description,
            IconUrl = iconUrl,
            PublishedDate = publishedDate,
            Authors = authors,
            ProjectUrl = projectUrl,
            Tags = tags,
            SupportedClientVersions = supportedClientVersions,
            Dependencies = dependencies,
            ReleaseNotes = releaseNotes,
            MinimumLicenseRequired = minimumLicenseRequired
        };
    }
}
