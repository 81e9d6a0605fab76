/*
 * Carries the inputs for packaging a solution as a sample as a data contract: identifying text,
 * images, two option flags, an output path and a module repository. Create copies each argument
 * into the matching property without validation, so a request is built in one call and serialized
 * through its DataMember properties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalSamplesService
{
    /// <summary>
    /// Request to package an existing solution as a sample and save it to a path.
    /// </summary>
    [DataContract]
    public class PackageSolutionAsSampleDTO
    {
        /// <summary>
        /// Identifier and Version name the sample being produced; neither is checked or formatted
        /// in this type.
        /// </summary>
        [DataMember]
        public string Identifier { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public string ShortDescription { get; set; }
        [DataMember]
        public string LongDescription { get; set; }
        [DataMember]
        public string CoverImageUrl { get; set; }
        /// <summary>
        /// The list is assigned by reference in Create, so later changes by the caller show
        /// through, and null stays null.
        /// </summary>
        [DataMember]
        public List<string> AdditionalImages { get; set; }
        /// <summary>
        /// Non-nullable here, so an unset flag serializes as false, unlike the nullable flags in
        /// SampleDetailsDTO.
        /// </summary>
        [DataMember]
        public bool AllowRenameApplication { get; set; }
        [DataMember]
        public bool IncludeSourceCode { get; set; }
        /// <summary>
        /// Taken as a plain string; no path normalization or existence check happens in this type.
        /// </summary>
        [DataMember]
        public string SaveToPath { get; set; }
        [DataMember]
        public string ModuleRepository { get; set; }
        /// <summary>
        /// Nullable, so a sample can be packaged without an organization.
        /// </summary>
        [DataMember]
        public Guid? OrganizationId { get; set; }
        /// <summary>
        /// Twelve positional parameters; two adjacent bools and many adjacent strings compile
        /// silently if swapped.
        /// </summary>
        public static PackageSolutionAsSampleDTO Create(string identifier, string version, string displayName, string shortDescription, string longDescription, string coverImageUrl, List<string> additionalImages, bool allowRenameApplication, bool includeSourceCode, string saveToPath, string moduleRepository, Guid? organizationId)
        {
            return new PackageSolutionAsSampleDTO
            {
                Identifier = identifier,
                Version = version,
                DisplayName = displayName,
                ShortDescription = shortDescription,
                LongDescription = longDescription,
                CoverImageUrl = coverImageUrl,
                AdditionalImages = additionalImages,
                AllowRenameApplication = allowRenameApplication,
                IncludeSourceCode = includeSourceCode,
                SaveToPath = saveToPath,
                ModuleRepository = moduleRepository,
                OrganizationId = organizationId
            };
        }
    }
}
