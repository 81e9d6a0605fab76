/*
 * Links a model identifier to a list of files. MetadataFileCorrelationDto names the model and
 * lists MetadataFileCorrelationFileDto entries. Each entry gives a file's relative and absolute
 * paths plus an optional location type and value. Both are data contracts with a static Create.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.Templates.Interfaces;

namespace Mimedor.BralaVo.Agent.Contracts.ModelerManagementService
{
    [DataContract]
    public class MetadataFileCorrelationDto
    {
        [DataMember]
        public string ModelId { get; set; }
        [DataMember]
        public List<MetadataFileCorrelationFileDto> Files { get; set; }
        public static MetadataFileCorrelationDto Create(string modelId, List<MetadataFileCorrelationFileDto> files)
        {
            return new MetadataFileCorrelationDto
            {
                ModelId = modelId,
                Files = files
            };
        }
    }

    [DataContract]
    public class MetadataFileCorrelationFileDto
    {
        [DataMember]
        public string RelativePath { get; set; }
        [DataMember]
        public string AbsolutePath { get; set; }
        /// <summary>
        /// Nullable, so a file can be sent without a location type. LocationValue is a separate
        /// string, and nothing here ties the two together or requires one when the other is set.
        /// </summary>
        [DataMember]
        public MetadataCorrelationLocationType? LocationType { get; set; }
        [DataMember]
        public string LocationValue { get; set; }
        public static MetadataFileCorrelationFileDto Create(string relativePath, string absolutePath, MetadataCorrelationLocationType? locationType, string locationValue)
        {
            return new MetadataFileCorrelationFileDto
            {
                RelativePath = relativePath,
                AbsolutePath = absolutePath,
                LocationType = locationType,
                LocationValue = locationValue
            };
        }
    }
}
