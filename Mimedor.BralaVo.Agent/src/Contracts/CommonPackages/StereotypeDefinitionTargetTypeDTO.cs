/*
 * Names one target type of a stereotype definition by Id and Name. StereotypeDefinitionDTO holds
 * lists of these as TargetTypes and TargetReferenceTypes, and Create assigns both strings as
 * given.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Runtime.Serialization;

[DataContract]
public class StereotypeDefinitionTargetTypeDTO
{
    public static StereotypeDefinitionTargetTypeDTO Create(string id, string name)
    {
        return new StereotypeDefinitionTargetTypeDTO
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
