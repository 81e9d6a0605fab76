/*
 * Holds the Criteria part of an ElementMappingSettingDTO: a specialization type and its id, three
 * optional conditions, and a FilterFunction string that is stored without any check.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class ElementMappingCriteriaSettingDTO
    {
        [DataMember]
        public string SpecializationType { get; set; }

        [DataMember]
        public string SpecializationTypeId { get; set; }

        /// <summary>
        /// This is nullable, like IsCollection and HasChildren, so each condition can be left null,
        /// which is a separate state from true or false, and the constructor leaves all three
        /// unset.
        /// </summary>
        [DataMember]
        public bool? HasTypeReference { get; set; }

        [DataMember]
        public bool? IsCollection { get; set; }

        [DataMember]
        public bool? HasChildren { get; set; }

        [DataMember]
        public string FilterFunction { get; set; }

        public ElementMappingCriteriaSettingDTO()
        {
            SpecializationType = default;
            SpecializationTypeId = default;
        }

        /// <summary>
        /// Copies all six arguments as given. Passing null for a condition keeps that condition
        /// unset.
        /// </summary>
        public static ElementMappingCriteriaSettingDTO Create( string specializationType, string specializationTypeId, bool? hasTypeReference, bool? isCollection, bool? hasChildren, string filterFunction )
        {
            return new ElementMappingCriteriaSettingDTO()
            {
                SpecializationType = specializationType,
                SpecializationTypeId = specializationTypeId,
                HasTypeReference = hasTypeReference,
                IsCollection = isCollection,
                HasChildren = hasChildren,
                FilterFunction = filterFunction
            };
        }
    }
}
