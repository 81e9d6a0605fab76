/*
 * Carries the three values passed when a package is created: specialization type id, name and
 * absolute path. Create assigns them as passed.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Runtime.Serialization;

[DataContract]
public class PackageCreateDTO
{
    /// <summary>
    /// This contract has no Id member, so a serialized instance carries no package id.
    /// </summary>
    public static PackageCreateDTO Create(string specializationTypeId, string name, string absolutePath)
    {
        return new PackageCreateDTO
        {
            SpecializationTypeId = specializationTypeId,
            Name = name,
            AbsolutePath = absolutePath,
        };
    }

    [DataMember]
    public string SpecializationTypeId { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string AbsolutePath { get; set; }
}
