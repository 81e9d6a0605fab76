/*
 * Names a specialization type for type-reference creation, along with a NameFunction string. An
 * instance is held by ElementMappingMapToSettingDTO.TypeReferenceCreation.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class ElementMappingTypeCreationSettingDTO
    {
        [DataMember]
        public string SpecializationType { get; set; }

        [DataMember]
        public string NameFunction { get; set; }


        public ElementMappingTypeCreationSettingDTO()
        {
            SpecializationType = default;
            NameFunction = default;
        }

        /// <summary>
        /// Stores both arguments as given, with no checks, so null or empty strings pass straight
        /// through.
        /// </summary>
        public static ElementMappingTypeCreationSettingDTO Create( string specializationType, string nameFunction)
        {
            return new ElementMappingTypeCreationSettingDTO()
            {
                SpecializationType = specializationType,
                NameFunction = nameFunction
            };
        }
    }
}
