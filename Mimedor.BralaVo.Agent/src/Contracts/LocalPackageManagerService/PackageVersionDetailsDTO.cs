/*
 * Gives full details of one package version: identifier, authors, links, tags, release notes,
 * icon, publish date, description, supported client versions, dependencies as
 * identifier-and-version pairs, client compatibility and a license level. It uses Identifier where
 * other DTOs here use Id or PackageId, and nests PackageVersionDetailsDependencyDTO for the
 * dependency list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class PackageVersionDetailsDTO
    {
        /// <summary>
        /// PublishedDate, IsCompatible and MinimumLicenseRequired are not listed, so the date
        /// starts as DateTime.MinValue, the flag as false and the string as null.
        /// </summary>
        public PackageVersionDetailsDTO()
        {
            Identifier = null;
            Version = null;
            Description = null;
            IconUrl = null;
            Authors = null;
            ProjectUrl = null;
            Tags = null;
            ReleaseNotes = null;
            SupportedClientVersions = null;
            Dependencies = null;
        }
        [DataMember]
        public string Identifier { get; set; }

        [DataMember]
        public string Authors { get; set; }

        [DataMember]
        public string ProjectUrl { get; set; }

        [DataMember]
        public string Tags { get; set; }

        [DataMember]
        public string ReleaseNotes { get; set; }

        [DataMember]
        public string IconUrl { get; set; }

        /// <summary>
        /// A non-nullable DateTime cannot be null, so an unset date shows up as DateTime.MinValue
        /// instead.
        /// </summary>
        [DataMember]
        public DateTime PublishedDate { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string SupportedClientVersions { get; set; }

        [DataMember]
        public List<PackageVersionDetailsDependencyDTO> Dependencies { get; set; }

        [DataMember]
        public bool IsCompatible { get; set; }

        [DataMember]
        public string MinimumLicenseRequired { get; set; }

        /// <summary>
        /// The parameter order (identifier, version, description, iconUrl, publishedDate and so on)
        /// differs from the property order, so positional calls must follow the signature; all
        /// thirteen values are stored as given.
        /// </summary>
        public static PackageVersionDetailsDTO Create(string identifier, string version, string description, string iconUrl, DateTime publishedDate, string authors, string projectUrl, string tags, string releaseNotes, string supportedClientVersions, List<PackageVersionDetailsDependencyDTO> dependencies, bool isCompatible, string minimumLicenseRequired)
        {
            return new PackageVersionDetailsDTO
            {
                Identifier = identifier,
                Version = version,
                Description = description,
                IconUrl = iconUrl,
                PublishedDate = publishedDate,
                Authors = authors,
                ProjectUrl = projectUrl,
                Tags = tags,
                ReleaseNotes = releaseNotes,
                SupportedClientVersions = supportedClientVersions,
                Dependencies = dependencies,
                IsCompatible = isCompatible,
                MinimumLicenseRequired = minimumLicenseRequired
            };
        }
    }
}
