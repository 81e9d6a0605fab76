    /*
     * One mapped end within an element-to-element mapping: a mapping expression, an optional
     * representation kind, the target path and the list of sources that feed it. Create copies
     * each argument onto its property and keeps the lists by reference.
     */
    using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Mapping
{
    [DataContract]
    public class ElementToElementMappedEndDTO
    {
        [DataMember]
        public string MappingExpression { get; set; }
        /// <summary>
        /// This is a nullable enum from the persistence model, where null means no representation
        /// was given, unlike the non-nullable Represents on AdvancedMappingMappingTypeDTO.
        /// </summary>
        [DataMember]
        public ElementMappingRepresentation? Represents { get; set; }
        [DataMember]
        public List<MappedPathTargetDTO> TargetPath { get; set; }
        [DataMember]
        public List<ElementToElementMappedEndSourceDTO> Sources { get; set; }

        public static ElementToElementMappedEndDTO Create(string mappingExpression, ElementMappingRepresentation? represents, List<MappedPathTargetDTO> targetPath, List<ElementToElementMappedEndSourceDTO> sources)
        {
            var result = new ElementToElementMappedEndDTO();
            result.MappingExpression = mappingExpression;
            result.Represents = represents;
            result.TargetPath = targetPath;
            result.Sources = sources;
            return result;
        }
    }
}
