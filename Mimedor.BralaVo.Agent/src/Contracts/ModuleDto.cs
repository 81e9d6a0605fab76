/*
 * Serializable module identifier pairing an Id with a Version string; Create fills both, while the
 * parameterless constructor leaves them null.
 */
using System.Runtime.Serialization;

namespace Mimedor.BralaVo.Agent.Contracts;

[DataContract]
public class ModuleDto
{
    public ModuleDto()
    {
        Id = null!;
        Version = null!;
    }

    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public string Version { get; set; }

    public static ModuleDto Create(string id, string version)
    {
        return new ModuleDto
        {
            Id = id,
            Version = version
        };
    }
}
