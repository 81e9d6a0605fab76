/*
 * Identifies one package for the reference lists in ModelerModelDTO and PackageModelDTO, with its
 * id, name, external reference, path, module and two flags. Create copies all seven arguments
 * unchanged.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Runtime.Serialization;

[DataContract]
public class PackageIdentifierModelDTO
{
    public static PackageIdentifierModelDTO Create(string packageId, string name, string externalReference, string absolutePath, bool isExternal, string module, bool? addedByUser)
    {
        return new PackageIdentifierModelDTO
        {
            PackageId = packageId,
            Name = name,
            ExternalReference = externalReference,
            AbsolutePath = absolutePath,
            IsExternal = isExternal,
            Module = module,
            AddedByUser = addedByUser
        };
    }

    [DataMember]
    public string PackageId { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string ExternalReference { get; set; }

    [DataMember]
    public string AbsolutePath { get; set; }

    /// <summary>
    /// IsExternal is a plain bool and always has a value, whereas AddedByUser is nullable, so a
    /// null there stays distinct from false.
    /// </summary>
    [DataMember]
    public bool IsExternal { get; set; }

    [DataMember]
    public string Module { get; set; }

    [DataMember]
    public bool? AddedByUser { get; set; }
}
