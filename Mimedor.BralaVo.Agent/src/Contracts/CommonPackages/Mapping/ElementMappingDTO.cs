    /*
     * Records how one element is mapped: the application and metadata it belongs to, the mapping
     * settings used, whether it is the root mapping, and the Path of targets it points to. Create
     * assigns all six values unchanged and keeps the Path list by reference.
     */
    using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Mapping
{
    [DataContract]
    public class ElementMappingDTO
    {
        [DataMember]
        public string ApplicationId { get; set; }
        [DataMember]
        public string MetadataId { get; set; }
        [DataMember]
        public string MappingSettingsId { get; set; }
        [DataMember]
        public bool IsRootMapping { get; set; }
        [DataMember]
        public List<MappedPathTargetDTO> Path { get; set; }
        /// <summary>
        /// This is a plain bool, so it can never be null and defaults to false.
        /// </summary>
        [DataMember]
        public bool AutoSyncTypeReference { get; set; }

        public static ElementMappingDTO Create(string applicationId, string metadataId, string mappingSettingsId, bool isRootMapping, List<MappedPathTargetDTO> path, bool autoSyncTypeReference)
        {
            var result = new ElementMappingDTO();
            result.ApplicationId = applicationId;
            result.MetadataId = metadataId;
            result.MappingSettingsId = mappingSettingsId;
            result.IsRootMapping = isRootMapping;
            result.Path = path;
            result.AutoSyncTypeReference = autoSyncTypeReference;
            return result;
        }
    }
}
