/*
 * Full details of one module version. Two derived flags are computed once, when the object is
 * built.
 */
using System;
using System.Collections.Generic;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.Packaging.Types;

namespace Mimedor.BralaVo.Packaging.Api;

public class ModuleVersionDetails
{
    public ModuleVersionDetails(string identifier, string version, string description, string iconUrl, DateTime publishedDate, string authors, string projectUrl, string tags, string releaseNotes, string supportedClientVersions, IReadOnlyCollection<ModuleDependency> dependencies, string minimumLicenseRequired)
    {
        // NuGetVersion.Parse throws on a malformed version, so construction fails for such input.
        // For "1.2.0-beta", IsPrerelease becomes true.
        var v = NuGet.Versioning.NuGetVersion.Parse(version);
        Identifier = identifier;
        Version = version;
        IsPrerelease = v.IsPrerelease;
        // Compatibility is checked against ClientVersion.SemanticVersion when the object is built.
        // Assigning Version or SupportedClientVersions later does not recompute IsPrerelease or
        // IsCompatible.
        IsCompatible = VersionUtility.IsWithin(ClientVersion.SemanticVersion, supportedClientVersions);
        Description = description;
        IconUrl = iconUrl;
        PublishedDate = publishedDate;
        Authors = authors;
        ProjectUrl = projectUrl;
        Tags = tags;
        ReleaseNotes = releaseNotes;
        SupportedClientVersions = supportedClientVersions;
        Dependencies = dependencies;
        MinimumLicenseRequired = minimumLicenseRequired;
    }

    public string Identifier { get; set; }
    
    public string Version { get; set; }

    public bool IsPrerelease { get; set; }
    
    public bool IsCompatible { get; set; }
    
    public string Description { get; set; }
    
    public string IconUrl { get; set; }
    
    public DateTime PublishedDate { get; set; }
    
    public string Authors { get; set; }
    
    public string ProjectUrl { get; set; }
    
    public string Tags { get; set; }
    
    public string ReleaseNotes { get; set; }
    
    public string SupportedClientVersions { get; set; }
    
    public IReadOnlyCollection<ModuleDependency> Dependencies { get; set; }
    
    public string MinimumLicenseRequired { get; set; }
}
