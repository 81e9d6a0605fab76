/*
 * Describes one end of an association as a serializable contract. It holds identity, naming and
 * display strings, two ordering values, a type reference, and nested lists of traits, stereotypes,
 * metadata pairs, mappings and child elements. Create builds a complete instance in one call,
 * while the parameterless constructor serves serializers and callers that set members one at a
 * time. Because ChildElements holds ElementDTO values, an end can carry a whole subtree of
 * elements.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages.Mapping;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages
{
    [DataContract]
    public class AssociationEndDTO
    {
        /// <summary>
        /// Sets the reference members to null, while Order stays 0 and SortChildren stays null by
        /// default.
        /// </summary>
        public AssociationEndDTO()
        {
            this.Id = null;
            this.ExternalReference = null;
            this.SpecializationType = null;
            this.SpecializationTypeId = null;
            this.Traits = null;
            this.TypeReference = null;
            this.Stereotypes = null;
            this.Metadata = null;
            this.Mappings = null;
            this.ChildElements = null;
        }

        /// <summary>
        /// Copies all sixteen arguments straight into the matching properties with no validation.
        /// List arguments are stored by reference, not copied, and nulls stay null.
        /// </summary>
        public static AssociationEndDTO Create(string id, string externalReference, string specializationType, string specializationTypeId, List<ImplementedTraitDTO> traits, string name, string value, string display, string comment, SortChildrenOptions? sortChildren, int order, TypeReferenceDTO typeReference, List<StereotypeDTO> stereotypes, List<KeyValuePairDTO> metadata, List<ElementToElementMappingDTO> mappings, List<ElementDTO> childElements)
        {
            return new AssociationEndDTO
            {
                Id = id,
                ExternalReference = externalReference,
                SpecializationType = specializationType,
                SpecializationTypeId = specializationTypeId,
                Traits = traits,
                Name = name,
                Value = value,
                Display = display,
                Comment = comment,
                SortChildren = sortChildren,
                Order = order,
                TypeReference = typeReference,
                Stereotypes = stereotypes,
                Metadata = metadata,
                Mappings = mappings,
                ChildElements = childElements
            };
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string ExternalReference { get; set; }

        [DataMember]
        public string SpecializationType { get; set; }

        [DataMember]
        public string SpecializationTypeId { get; set; }

        [DataMember]
        public List<ImplementedTraitDTO> Traits { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string Display { get; set; }

        [DataMember]
        public string Comment { get; set; }

        /// <summary>
        /// Nullable, so a missing sort choice stays distinct from every SortChildrenOptions value.
        /// </summary>
        [DataMember]
        public SortChildrenOptions? SortChildren { get; set; }

        /// <summary>
        /// A plain int, so an end built through the constructor without setting Order reports 0
        /// rather than no value.
        /// </summary>
        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public TypeReferenceDTO TypeReference { get; set; }

        [DataMember]
        public List<StereotypeDTO> Stereotypes { get; set; }

        [DataMember]
        public List<KeyValuePairDTO> Metadata { get; set; }

        [DataMember]
        public List<ElementToElementMappingDTO> Mappings { get; set; }

        [DataMember]
        public List<ElementDTO> ChildElements { get; set; }

    }
}
