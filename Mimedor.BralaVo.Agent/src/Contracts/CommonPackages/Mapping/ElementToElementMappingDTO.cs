    /*
     * Top level of an element-to-element mapping: a type by name and Id, source and target element
     * identifiers, and the mapped ends between them. It nests ElementSolutionIdentifierDTO and
     * ElementToElementMappedEndDTO, which in turn hold sources and paths, so serializing it writes
     * the whole tree.
     */
    using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Mapping
{
    [DataContract]
    public class ElementToElementMappingDTO
    {
        [DataMember]
        public string Type { get; set; }
        [DataMember]
        public string TypeId { get; set; }
        [DataMember]
        public ElementSolutionIdentifierDTO Source { get; set; }
        [DataMember]
        public ElementSolutionIdentifierDTO Target { get; set; }
        [DataMember]
        public List<ElementToElementMappedEndDTO> MappedEnds { get; set; }

        /// <summary>
        /// Source and target share one parameter type, so swapping them still compiles.
        /// </summary>
        public static ElementToElementMappingDTO Create(string type, string typeId, ElementSolutionIdentifierDTO source, ElementSolutionIdentifierDTO target, List<ElementToElementMappedEndDTO> mappedEnds)
        {
            var result = new ElementToElementMappingDTO();
            result.Type = type;
            result.TypeId = typeId;
            result.Source = source;
            result.Target = target;
            result.MappedEnds = mappedEnds;
            return result;
        }
    }
}
