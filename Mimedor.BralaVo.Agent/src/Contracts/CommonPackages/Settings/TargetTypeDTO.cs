/*
 * Holds a Type and TypeId pair as a serializable data contract; TypeReferenceSettingDTO lists
 * these as its target types. The constructor leaves both null, and Create copies its two string
 * arguments, type first.
 */
using System;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class TargetTypeDTO
    {
        public TargetTypeDTO()
        {
            Type = default;
            TypeId = default;
        }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string TypeId { get; set; }

        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetTypeDTO Create(string type, string typeId)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TargetTypeDTO()
            {
                Type = type,
                TypeId = typeId,
            };
        }
    }
}
