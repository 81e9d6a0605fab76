/*
 * Describes one configurable value of an installed module: its key, the default, the current
 * value, a ConfigType and a description. Default and Value are separate strings, so a client can
 * show both and tell whether the current value differs from the default.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;

namespace Mimedor.BralaVo.Agent.Contracts.LocalPackageManagerService
{
    [DataContract]
    public class InstalledOverrideValueDTO
    {
        public InstalledOverrideValueDTO()
        {
            Key = null;
            Default = null;
            Value = null;
            Description = null;
        }

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Default { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public ConfigType Type { get; set; }

        [DataMember]
        public string Description { get; set; }

        public static InstalledOverrideValueDTO Create(string key, string @default, string value, ConfigType type, string description)
        {
            return new InstalledOverrideValueDTO
            {
                Key = key,
                Default = @default,
                Value = value,
                Type = type,
                Description = description
            };
        }
    }
}
