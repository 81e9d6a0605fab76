/*
 * Represents a single override as a data contract whose key and value are both strings. Typed
 * values therefore travel as text and are not interpreted here; Create sets the pair.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Mimedor.BralaVo.Agent.Contracts.ModuleConfigurationService
{
    [DataContract]
    public class ModuleItemConfigurationOverrideDTO
    {
        [DataMember]
        public string Key { get; set; }
        [DataMember]
        public string Value { get; set; }

        public static ModuleItemConfigurationOverrideDTO Create(string key, string value)
        {
            return new ModuleItemConfigurationOverrideDTO
            {
                Key = key,
                Value = value
            };
        }
    }
}
