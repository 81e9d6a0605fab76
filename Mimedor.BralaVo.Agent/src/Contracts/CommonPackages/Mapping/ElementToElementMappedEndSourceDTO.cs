    /*
     * One source feeding a mapped end: the mapping type by name and Id, an expression identifier,
     * and the path of targets leading to the source element. Create assigns these four values as
     * given.
     */
    using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Mapping
{
    [DataContract]
    public class ElementToElementMappedEndSourceDTO
    {
        [DataMember]
        public string MappingType { get; set; }
        [DataMember]
        public string MappingTypeId { get; set; }
        [DataMember]
        public string ExpressionIdentifier { get; set; }
        /// <summary>
        /// Uses the same MappedPathTargetDTO element type as TargetPath on
        /// ElementToElementMappedEndDTO, so path steps are described the same way on both sides.
        /// </summary>
        [DataMember]
        public List<MappedPathTargetDTO> Path { get; set; }

        public static ElementToElementMappedEndSourceDTO Create(string mappingType, string mappingTypeId, string expressionIdentifier, List<MappedPathTargetDTO> path)
        {
            var result = new ElementToElementMappedEndSourceDTO();
            result.MappingType = mappingType;
            result.MappingTypeId = mappingTypeId;
            result.ExpressionIdentifier = expressionIdentifier;
            result.Path = path;
            return result;
        }
    }
}
