/*
 * Reports one installed module found by a search: package metadata, compatibility with the client,
 * whether the local package is missing, a license level, and the applications the module is
 * installed in. Its Create factory sits above the properties and takes its eleven values in
 * property order.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;

[DataContract]
public class InstalledModuleSearchResultDTO
{
    /// <summary>
    /// MinimumLicenseRequired is not listed but still starts as null, and both flags start false.
    /// </summary>
    public InstalledModuleSearchResultDTO()
    {
        Id = null;
        Summary = null;
        Description = null;
        Authors = null;
        IconUrl = null;
        Version = null;
        SupportedClientVersions = null;
        InstalledInApplications = null;
    }

    public static InstalledModuleSearchResultDTO Create(string id, string summary, string description, string authors, string iconUrl, string version, bool isCompatible, string supportedClientVersions, bool localPackageNotFound, string minimumLicenseRequired, List<ApplicationInstalledModuleDTO> installedInApplications)
    {
        return new InstalledModuleSearchResultDTO
        {
            Id = id,
            Summary = summary,
            Description = description,
            Authors = authors,
            IconUrl = iconUrl,
            Version = version,
            IsCompatible = isCompatible,
            SupportedClientVersions = supportedClientVersions,
            LocalPackageNotFound = localPackageNotFound,
            MinimumLicenseRequired = minimumLicenseRequired,
            InstalledInApplications = installedInApplications
        };
    }

    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public string Summary { get; set; }

    [DataMember]
    public string Description { get; set; }

    [DataMember]
    public string Authors { get; set; }

    [DataMember]
    public string IconUrl { get; set; }

    [DataMember]
    public string Version { get; set; }

    [DataMember]
    public bool IsCompatible { get; set; }

    [DataMember]
    public string SupportedClientVersions { get; set; }

    /// <summary>
    /// This is independent of IsCompatible, so a result can be marked compatible and still report
    /// no local package.
    /// </summary>
    [DataMember]
    public bool LocalPackageNotFound { get; set; }

    [DataMember]
    public string MinimumLicenseRequired { get; set; }

    /// <summary>
    /// Create stores the caller's list by reference.
    /// </summary>
    [DataMember]
    public List<ApplicationInstalledModuleDTO> InstalledInApplications { get; set; }
}
