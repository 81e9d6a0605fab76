/*
 * Holds one ordered type entry, such as those in PackageSettingsDTO.AcceptedChildren, as a
 * serializable data contract: an integer order, a type name and id, and an AllowMultiple flag. The
 * constructor body is empty, so Order starts at 0, AllowMultiple at false and both strings at null
 * until they are set or filled by Create.
 */
using System;
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings
{
    [DataContract]
    public class TypeOrderDTO
    {
        public TypeOrderDTO()
        {
        }

        [DataMember]
        public int Order { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string TypeId { get; set; }

        [DataMember]
        public bool AllowMultiple { get; set; }

        public static Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TypeOrderDTO Create(int order, string type, string typeId, bool allowMultiple)
        {
            return new Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.TypeOrderDTO()
            {
                Order = order,
                Type = type,
                TypeId = typeId,
                AllowMultiple = allowMultiple,
            };
        }
    }
}
