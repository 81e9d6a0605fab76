/*
 * Holds one stereotype property value together with a DefinitionId string, a name, an IsActive
 * flag and an optional list of nested stereotypes. Create copies the six arguments unchanged.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Collections.Generic;
using System.Runtime.Serialization;

[DataContract]
public class StereotypePropertyDTO
{
    public static StereotypePropertyDTO Create(string id, string definitionId, string name, string value, bool isActive, List<StereotypeDTO> itemList)
    {
        return new StereotypePropertyDTO
        {
            Id = id,
            DefinitionId = definitionId,
            Name = name,
            Value = value,
            IsActive = isActive,
            ItemList = itemList
        };
    }

    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public string DefinitionId { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string Value { get; set; }

    [DataMember]
    public bool IsActive { get; set; }

    /// <summary>
    /// ItemList holds StereotypeDTO instances, which hold StereotypePropertyDTO lists in turn, so
    /// serialization recurses through both types.
    /// </summary>
    [DataMember]
    public List<StereotypeDTO> ItemList { get; set; }
}
