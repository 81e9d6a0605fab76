/*
 * Holds the published description of a sample as a data contract, including supported client
 * versions, images, icon, authors, and short and long descriptions. Create sets all twelve
 * DataMember properties from arguments in declaration order. Unlike SampleDetailsDTO, its two
 * option flags are plain bools, so an absent value deserializes as false rather than null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;

namespace Mimedor.BralaVo.Agent.Contracts.LocalSamplesService
{
    [DataContract]
    public class SampleSpecificationDTO
    {
        [DataMember]
        public string Identifier { get; set; }
        [DataMember]
        public string Version { get; set; }
        /// <summary>
        /// Kept as a single string; no parsing or range check happens here.
        /// </summary>
        [DataMember]
        public string SupportedClientVersions { get; set; }
        [DataMember]
        public List<string> AdditionalImages { get; set; }
        [DataMember]
        public string CoverImageUrl { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public IconDTO Icon { get; set; }
        [DataMember]
        public string Authors { get; set; }
        [DataMember]
        public string ShortDescription { get; set; }
        [DataMember]
        public string LongDescription { get; set; }
        [DataMember]
        public bool AllowRenameApplication { get; set; }
        [DataMember]
        public bool IncludeSourceCode { get; set; }
        /// <summary>
        /// Assigns each argument directly and stores the additionalImages list by reference. The
        /// two trailing bools must be given in the order allowRenameApplication, then
        /// includeSourceCode.
        /// </summary>
        public static SampleSpecificationDTO Create(string identifier, string version, string supportedClientVersions, List<string> additionalImages, string coverImageUrl, string displayName, IconDTO icon, string authors, string shortDescription, string longDescription, bool allowRenameApplication, bool includeSourceCode)
        {
            return new SampleSpecificationDTO
            {
                Identifier = identifier,
                Version = version,
                SupportedClientVersions = supportedClientVersions,
                AdditionalImages = additionalImages,
                CoverImageUrl = coverImageUrl,
                DisplayName = displayName,
                Icon = icon,
                Authors = authors,
                ShortDescription = shortDescription,
                LongDescription = longDescription,
                AllowRenameApplication = allowRenameApplication,
                IncludeSourceCode = includeSourceCode
            };
        }
    }
}
