/*
 * Describes one folder for serialization: Create copies its five arguments into the matching
 * data-member properties unchanged, keeping the stereotype list by reference.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Collections.Generic;
using System.Runtime.Serialization;

[DataContract]
public class FolderDTO
{
    public static FolderDTO Create(string id, string comment, string name, string parentFolderId, List<StereotypeDTO> stereotypes)
    {
        return new FolderDTO
        {
            Id = id,
            Comment = comment,
            Name = name,
            ParentFolderId = parentFolderId,
            Stereotypes = stereotypes
        };
    }

    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public string Comment { get; set; }

    [DataMember]
    public string Name { get; set; }

    /// <summary>
    /// ParentFolderId is a plain string id, and nothing here checks that it names an existing
    /// folder.
    /// </summary>
    [DataMember]
    public string ParentFolderId { get; set; }

    [DataMember]
    public List<StereotypeDTO> Stereotypes { get; set; }
}
