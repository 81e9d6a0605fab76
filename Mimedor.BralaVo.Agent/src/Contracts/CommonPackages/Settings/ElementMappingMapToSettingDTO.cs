/*
 * Holds the MapTo part of an ElementMappingSettingDTO: the target specialization type and its id,
 * a ChildMappingMode, a UseMappingSettings string and an optional
 * ElementMappingTypeCreationSettingDTO for type references.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class ElementMappingMapToSettingDTO
    {
        [DataMember]
        public string SpecializationType { get; set; }

        [DataMember]
        public string SpecializationTypeId { get; set; }

        /// <summary>
        /// The constructor sets only the three strings, so this enum keeps its zero value until
        /// Create or the setter assigns one.
        /// </summary>
        [DataMember]
        public ChildMappingMode ChildMappingMode { get; set; }

        [DataMember]
        public string UseMappingSettings { get; set; }

        /// <summary>
        /// The constructor does not set this, so it stays null unless Create or the setter gives a
        /// value. Readers must therefore allow for it being absent.
        /// </summary>
        [DataMember]
        public ElementMappingTypeCreationSettingDTO TypeReferenceCreation { get; set; }

        public ElementMappingMapToSettingDTO()
        {
            SpecializationType = default;
            SpecializationTypeId = default;
            UseMappingSettings = default;
        }

        public static ElementMappingMapToSettingDTO Create( string specializationType, string specializationTypeId, ChildMappingMode childMappingMode, string useMappingSettings, ElementMappingTypeCreationSettingDTO typeReferenceCreation )
        {
            return new ElementMappingMapToSettingDTO()
            {
                SpecializationType = specializationType,
                SpecializationTypeId = specializationTypeId,
                ChildMappingMode = childMappingMode,
                UseMappingSettings = useMappingSettings,
                TypeReferenceCreation = typeReferenceCreation,
            };
        }
    }
}
