/*
 * Summarizes an application for listing and lookup: identity, description, locations, icon,
 * client-version compatibility, template and metadata locations.
 * IApplicationService.LookupApplications returns a list of these, and LookupApplication returns
 * one for a path. Create is the only member that sets all twelve properties. Its parameter order
 * differs from the order the properties are declared in, so check arguments against the parameter
 * list rather than the property list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Common.Types;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
{
    [DataContract]
    public class ApplicationLookupDTO
    {
        /// <summary>
        /// SolutionFolder, IconType, TemplateId and IsCompatibleWithClientVersion are not assigned
        /// here, so they keep their defaults of null, null, null and false.
        /// </summary>
        public ApplicationLookupDTO()
        {
            Id = null;
            Name = null;
            Description = null;
            RelativeLocation = null;
            Icon = null;
            AbsolutePath = null;
            MinClientVersion = null;
            MetadataLocations = null;
        }

        public static ApplicationLookupDTO Create(string id, string name, string description, string relativeLocation, string solutionFolder, string icon, IconType? iconType, string absolutePath, bool isCompatibleWithClientVersion, string minClientVersion, string templateId, List<ApplicationMetadataDTO> metadataLocations)
        {
            return new ApplicationLookupDTO
            {
                Id = id,
                Name = name,
                Description = description,
                RelativeLocation = relativeLocation,
                SolutionFolder = solutionFolder,
                Icon = icon,
                IconType= iconType,
                AbsolutePath = absolutePath,
                IsCompatibleWithClientVersion = isCompatibleWithClientVersion,
                MinClientVersion = minClientVersion,
                TemplateId = templateId,
                MetadataLocations = metadataLocations,
            };
        }

        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string RelativeLocation { get; set; }
        [DataMember]
        public string SolutionFolder { get; set; }

        [DataMember]
        public string Icon { get; set; }

        /// <summary>
        /// Nullable, so a lookup can carry no icon type at all; the value travels separately from
        /// the Icon string.
        /// </summary>
        [DataMember]
        public IconType? IconType { get; set; }

        [DataMember]
        public string AbsolutePath { get; set; }
        [DataMember]
        public List<ApplicationMetadataDTO> MetadataLocations { get; set; }
        [DataMember]
        public bool IsCompatibleWithClientVersion { get; set; }
        [DataMember]
        public string MinClientVersion { get; set; }
        [DataMember]
        public string TemplateId { get; set; }
    }
}
