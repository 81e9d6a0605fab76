/*
 * Serializable summary of one model: its id, name, absolute path, a ModelerSettingsDTO and a list
 * of PackageIdentifierModelDTO package references. Create copies the five arguments into the
 * data-member properties with no validation, so Settings or PackageReferences may be null.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Collections.Generic;
using System.Runtime.Serialization;
using Contracts.CommonPackages.Settings;

[DataContract]
public class ModelerModelDTO
{
    public static ModelerModelDTO Create(string id, string name, string absolutePath, ModelerSettingsDTO settings, List<PackageIdentifierModelDTO> packageReferences)
    {
        return new ModelerModelDTO
        {
            Id = id,
            Name = name,
            AbsolutePath = absolutePath,
            Settings = settings,
            PackageReferences = packageReferences
        };
    }

    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string AbsolutePath { get; set; }

    [DataMember]
    public ModelerSettingsDTO Settings { get; set; }

    /// <summary>
    /// The list is held by reference, so adding to the caller's list after Create also changes this
    /// DTO.
    /// </summary>
    [DataMember]
    public List<PackageIdentifierModelDTO> PackageReferences { get; set; }
}
