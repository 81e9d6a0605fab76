/*
 * Lookup record for a package, holding identity, type, name, paths, two flags and two icons, all
 * serialized as data members. Unlike the other contracts in this folder, the properties come
 * before the Create factory. Create's parameters still follow the same order as the properties,
 * and it assigns each one unchanged.
 */
namespace Mimedor.BralaVo.Agent.Contracts.CommonPackages;

using System.Runtime.Serialization;

[DataContract]
public class PackageLookupDTO
{
    [DataMember]
    public string PackageId { get; set; }

    [DataMember]
    public string PackageType { get; set; }

    [DataMember]
    public string Name { get; set; }

    /// <summary>
    /// Icon and SourceIcon are separate IconDTO references, either of which may be null, and Create
    /// stores the references it is given.
    /// </summary>
    [DataMember]
    public IconDTO Icon { get; set; }

    [DataMember]
    public string ExternalReference { get; set; }

    [DataMember]
    public string AbsolutePath { get; set; }

    /// <summary>
    /// IsExternal and IsModulePackage are independent bools, and nothing here stops both from being
    /// true.
    /// </summary>
    [DataMember]
    public bool IsExternal { get; set; }

    [DataMember]
    public bool IsModulePackage { get; set; }

    [DataMember]
    public string Source { get; set; }

    [DataMember]
    public IconDTO SourceIcon { get; set; }

    public static PackageLookupDTO Create(string packageId, string packageType, string name, IconDTO icon, string externalReference, string absolutePath, bool isExternal, bool isModulePackage, string source, IconDTO sourceIcon)
    {
        return new PackageLookupDTO
        {
            PackageId = packageId,
            PackageType = packageType,
            Name = name,
            Icon = icon,
            ExternalReference = externalReference,
            AbsolutePath = absolutePath,
            IsExternal = isExternal,
            IsModulePackage = isModulePackage,
            Source = source,
            SourceIcon = sourceIcon,
        };
    }
}
