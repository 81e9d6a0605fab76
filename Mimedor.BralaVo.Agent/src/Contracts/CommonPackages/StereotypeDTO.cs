/*
 * Represents one stereotype as attached to an element, folder or package through their Stereotypes
 * lists. It carries a DefinitionId, the defining package's id and name, a comment, a flag and its
 * property values. Create copies all seven arguments unchanged. Each StereotypePropertyDTO in
 * Properties can itself hold an ItemList of StereotypeDTO, so the two types nest inside each other
 * as deep as the data goes.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Collections.Generic;
using System.Runtime.Serialization;

[DataContract]
public class StereotypeDTO
{
    public static StereotypeDTO Create(string definitionId, string name, string comment, bool addedByDefault, List<StereotypePropertyDTO> properties, string definitionPackageName, string definitionPackageId)
    {
        return new StereotypeDTO
        {
            DefinitionId = definitionId,
            Name = name,
            Comment = comment,
            AddedByDefault = addedByDefault,
            Properties = properties,
            DefinitionPackageName = definitionPackageName,
            DefinitionPackageId = definitionPackageId,
        };
    }

    [DataMember]
    public string DefinitionId { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string Comment { get; set; }

    /// <summary>
    /// AddedByDefault is a plain bool, so it reads false whenever it was not set.
    /// </summary>
    [DataMember]
    public bool AddedByDefault { get; set; }

    [DataMember]
    public List<StereotypePropertyDTO> Properties { get; set; }

    [DataMember]
    public string DefinitionPackageName { get; set; }

    [DataMember]
    public string DefinitionPackageId { get; set; }
}
