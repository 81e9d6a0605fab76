/*
 * Bundles one mapping setting: an Id together with its Criteria, MapTo and Behaviour parts.
 * ChildMappingSettings holds further settings of this same type, so one setting can form a tree of
 * any depth, and every level is serialized the same way.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class ElementMappingSettingDTO
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public ElementMappingCriteriaSettingDTO Criteria { get; set; }

        [DataMember]
        public ElementMappingMapToSettingDTO MapTo { get; set; }

        [DataMember]
        public ElementMappingBehaviourSettingDTO Behaviour { get; set; }

        /// <summary>
        /// Each entry can hold its own children. Code that walks the tree must handle a null list
        /// as well as an empty one, because the constructor leaves this list null.
        /// </summary>
        [DataMember]
        public List<ElementMappingSettingDTO> ChildMappingSettings { get; set; }

        public ElementMappingSettingDTO()
        {
            Id = default;
            Criteria = default;
            MapTo = default;
            Behaviour = default;
            ChildMappingSettings = default;
        }

        public static ElementMappingSettingDTO Create( string id, ElementMappingCriteriaSettingDTO criteria, ElementMappingMapToSettingDTO mapTo, ElementMappingBehaviourSettingDTO behaviour, List<ElementMappingSettingDTO> childMappingSettings)
        {
            return new ElementMappingSettingDTO()
            {
                Id = id,
                Criteria = criteria,
                MapTo = mapTo,
                Behaviour = behaviour,
                ChildMappingSettings = childMappingSettings,
            };
        }
    }
}
