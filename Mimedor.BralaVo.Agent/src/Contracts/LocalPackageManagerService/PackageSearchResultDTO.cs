/*
 * Reports one package found in a search: id, summary, authors, version string, icon URL, client
 * compatibility, supported client versions and a minimum license level.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService;

[DataContract]
public class PackageSearchResultDTO
{
    /// <summary>
    /// MinimumLicenseRequired is not listed but still starts as null, and IsCompatible starts
    /// false.
    /// </summary>
    public PackageSearchResultDTO()
    {
        Id = null;
        Summary = null;
        Authors = null;
        Version = null;
        IconUrl = null;
        SupportedClientVersions = null;
    }

    /// <summary>
    /// The eight parameters map onto the eight properties in their declaration order; the factory
    /// sits above the properties it sets.
    /// </summary>
    public static PackageSearchResultDTO Create(string id
            , string summary
            , string authors
            , string version
            , string iconUrl
            , bool isCompatible
            , string supportedClientVersions
            , string minimumLicenseRequired)
    {
        return new PackageSearchResultDTO
        {
            Id = id
                , Summary = summary
                , Authors = authors
                , Version = version
                , IconUrl = iconUrl
                , IsCompatible = isCompatible
                , SupportedClientVersions = supportedClientVersions
                , MinimumLicenseRequired = minimumLicenseRequired
        };
    }

    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public string Summary { get; set; }

    [DataMember]
    public string Authors { get; set; }

    [DataMember]
    public string Version { get; set; }

    [DataMember]
    public string IconUrl { get; set; }

    /// <summary>
    /// This arrives already decided through Create or a setter; nothing here compares
    /// SupportedClientVersions with a client version.
    /// </summary>
    [DataMember]
    public bool IsCompatible { get; set; }

    [DataMember]
    public string SupportedClientVersions { get; set; }

    [DataMember]
    public string MinimumLicenseRequired { get; set; }
}
