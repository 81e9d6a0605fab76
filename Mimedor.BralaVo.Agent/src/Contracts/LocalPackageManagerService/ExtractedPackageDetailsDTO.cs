/*
 * Carries the metadata and raw bytes of a package as a data contract, together with a list of
 * dependency entries. All ten properties are DataMember fields, so a serializer working from data
 * contracts includes each one. Create assigns them all from its arguments in one call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class ExtractedPackageDetailsDTO
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Summary { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string Authors { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public string ProjectUrl { get; set; }
        [DataMember]
        public string Tags { get; set; }
        [DataMember]
        public string IconUrl { get; set; }
        [DataMember]
        public List<ExtractedPackageDependencyDTO> Dependencies { get; set; }
        /// <summary>
        /// The package content as a byte array. DataContractSerializer and Json.NET both write byte
        /// arrays as base64 text, so large packages make the serialized message noticeably larger.
        /// </summary>
        [DataMember]
        public byte[] File { get; set; }
        /// <summary>
        /// Stores the dependency list and byte array references as given, so later changes the
        /// caller makes to either show through this object.
        /// </summary>
        public static ExtractedPackageDetailsDTO Create(string id, string summary, string description, string authors, string version,
            string projectUrl, string tags, string iconUrl, List<ExtractedPackageDependencyDTO> dependencies, byte[] file)
        {
            return new ExtractedPackageDetailsDTO
            {
                Id = id,
                Summary = summary,
                Description = description,
                Authors = authors,
                Version = version,
                ProjectUrl = projectUrl,
                Tags = tags,
                IconUrl = iconUrl,
                Dependencies = dependencies,
                File = file
            };
        }
    }
}
