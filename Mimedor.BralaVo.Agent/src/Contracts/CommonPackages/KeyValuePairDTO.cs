/*
 * Holds one string key and value for serialization; metadata travels as a list of these, so unlike
 * a dictionary, duplicate or null keys are kept exactly as supplied.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Runtime.Serialization;

[DataContract]
public class KeyValuePairDTO
{
    public static KeyValuePairDTO Create(string key, string value)
    {
        return new KeyValuePairDTO
        {
            Key = key,
            Value = value
        };
    }

    [DataMember]
    public string Key { get; set; }

    [DataMember]
    public string Value { get; set; }
}
