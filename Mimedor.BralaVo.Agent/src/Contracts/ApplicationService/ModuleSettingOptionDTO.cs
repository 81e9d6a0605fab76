/*
 * One selectable choice for a module setting, a value paired with a description and held in
 * ModuleSettingDTO.Options; both strings start out null.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.ApplicationService
    {
    [DataContract]
    public class ModuleSettingOptionDTO
    {
        public ModuleSettingOptionDTO()
        {
            Value = null;
            Description = null;
        }

        public static ModuleSettingOptionDTO Create(
            string value,
            string description)
        {
            return new()
            {
                Value = value,
                Description = description
            };
        }

        [DataMember]
        public string Value { get; set; }
        [DataMember]
        public string Description { get; set; }
    }
    }
