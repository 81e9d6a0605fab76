/*
 * Pairs an Id with a Name for one entry in ElementDTO.GenericTypes, and Create assigns the two
 * strings as given, null or empty included.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Runtime.Serialization;

[DataContract]
public class GenericTypeDTO
{
    public static GenericTypeDTO Create(string id, string name)
    {
        return new GenericTypeDTO
        {
            Id = id,
            Name = name
        };
    }

    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public string Name { get; set; }
}
