    /*
     * Top-level settings for an advanced mapping. It holds a title, the mapping type by name and
     * Id, function strings for whether the mapping is required and for finding the source and
     * target root elements, element settings for each side, the list of mapping types, and a
     * projection direction. Create assigns the ten values unchanged and keeps lists by reference.
     */
    using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using System.Collections.Generic;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.Mapping
{
    [DataContract]
    public class AdvancedMappingSettingsDTO
    {
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string MappingType { get; set; }
        [DataMember]
        public string MappingTypeId { get; set; }
		[DataMember]
        public string IsRequiredFunction { get; set; }
		[DataMember]
        public string SourceRootElementFunction { get; set; }
		[DataMember]
		public string TargetRootElementFunction { get; set; }
        /// <summary>
        /// Source and target settings share the AdvancedMappingElementSettingDTO element type, so
        /// the two lists can be swapped without a compile error.
        /// </summary>
        [DataMember]
        public List<AdvancedMappingElementSettingDTO> SourceSettings { get; set; }
        [DataMember]
        public List<AdvancedMappingElementSettingDTO> TargetSettings { get; set; }
        /// <summary>
        /// Each entry is one AdvancedMappingMappingTypeDTO, and an empty or null list is stored as
        /// given.
        /// </summary>
        [DataMember]
        public List<AdvancedMappingMappingTypeDTO> MappingTypes { get; set; }
        /// <summary>
        /// The projection direction is a free string rather than an enum, so any value passes
        /// through serialization.
        /// </summary>
        [DataMember]
        public string ProjectionDirection { get; set; }

        public static AdvancedMappingSettingsDTO Create(string title, string mappingType, string mappingTypeId, string isRequiredFunction, string sourceRootElementFunction, string targetRootElementFunction, List<AdvancedMappingElementSettingDTO> sourceSettings, List<AdvancedMappingElementSettingDTO> targetSettings, List<AdvancedMappingMappingTypeDTO> mappingTypes, string projectionDirection)
        {
            var result = new AdvancedMappingSettingsDTO();
            result.Title = title;
            result.MappingType = mappingType;
            result.MappingTypeId = mappingTypeId;
            result.IsRequiredFunction = isRequiredFunction;
            result.SourceRootElementFunction = sourceRootElementFunction;
            result.TargetRootElementFunction = targetRootElementFunction;
            result.SourceSettings = sourceSettings;
            result.TargetSettings = targetSettings;
            result.MappingTypes = mappingTypes;
            result.ProjectionDirection = projectionDirection;
            return result;
        }
    }
}
