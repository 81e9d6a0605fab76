    /*
     * Settings for one mapping type within advanced mapping settings. It holds which element types
     * may act as source and target, each side's filter and arrow functions as strings, which
     * source child types to sync, what the mapping represents, how its line is drawn, a validation
     * function and whether auto-mapping is allowed. AdvancedMappingSettingsDTO keeps a list of
     * these in MappingTypes, and Create assigns all fourteen values in declaration order.
     */
    using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.Mapping
{
    [DataContract]
    public class AdvancedMappingMappingTypeDTO
    {
        [DataMember]
        public string MappingType { get; set; }
        [DataMember]
        public string MappingTypeId { get; set; }
        /// <summary>
        /// The source, target and sync child type lists all use MappingElementSettingIdentifierDTO,
        /// a plain Id and Name pair.
        /// </summary>
        [DataMember]
        public List<MappingElementSettingIdentifierDTO> SourceTypes { get; set; }
        [DataMember]
        public string SourceFilterFunction { get; set; }
        [DataMember]
        public string SourceArrowFunction { get; set; }
        [DataMember]
        public List<MappingElementSettingIdentifierDTO> TargetTypes { get; set; }
        [DataMember]
        public string TargetFilterFunction { get; set; }
        [DataMember]
        public string TargetArrowFunction { get; set; }
        [DataMember]
        public List<MappingElementSettingIdentifierDTO> SyncSourceChildTypes { get; set; }
        /// <summary>
        /// A non-nullable enum, so unlike Represents on ElementToElementMappedEndDTO it can never
        /// be null.
        /// </summary>
        [DataMember]
        public ElementMappingRepresentation Represents { get; set; }
        /// <summary>
        /// Line colour and dash pattern are kept as raw strings, and no format check happens here.
        /// </summary>
        [DataMember]
        public string LineColor { get; set; }
        [DataMember]
        public string LineDashArray { get; set; }
        [DataMember]
        public string ValidationFunction { get; set; }
        [DataMember]
        public bool AllowAutoMap { get; set; }

        /// <summary>
        /// Source arguments come before target arguments, each as list, filter and then arrow; the
        /// filter and arrow strings can be swapped without a compile error.
        /// </summary>
        public static AdvancedMappingMappingTypeDTO Create(string mappingType, string mappingTypeId, List<MappingElementSettingIdentifierDTO> sourceTypes, string sourceFilterFunction, string sourceArrowFunction, List<MappingElementSettingIdentifierDTO> targetTypes, string targetFilterFunction, string targetArrowFunction, List<MappingElementSettingIdentifierDTO> syncSourceChildTypes, ElementMappingRepresentation represents, string lineColor, string lineDashArray, string validationFunction, bool allowAutoMap)
        {
            var result = new AdvancedMappingMappingTypeDTO();
            result.MappingType = mappingType;
            result.MappingTypeId = mappingTypeId;
            result.SourceTypes = sourceTypes;
            result.SourceFilterFunction = sourceFilterFunction;
            result.SourceArrowFunction = sourceArrowFunction;
            result.TargetTypes = targetTypes;
            result.TargetFilterFunction = targetFilterFunction;
            result.TargetArrowFunction = targetArrowFunction;
            result.SyncSourceChildTypes = syncSourceChildTypes;
            result.Represents = represents;
            result.LineColor = lineColor;
            result.LineDashArray = lineDashArray;
            result.ValidationFunction = validationFunction;
            result.AllowAutoMap = allowAutoMap;
            return result;
        }
    }
}
