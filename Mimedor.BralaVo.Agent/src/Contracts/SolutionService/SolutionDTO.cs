/*
 * Serializable full description of a solution: identity and display data, its location as an
 * absolute path, a directory and two relative paths, the last used application template Id and an
 * integer RequiresMigration value.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Common.Types;

namespace Mimedor.BralaVo.Agent.Contracts.SolutionService;

[DataContract]
public class SolutionDTO
{
    public SolutionDTO()
    {
        // Every string property starts as null here despite its non-nullable declaration; only
        // Create or an initializer gives it a value.
        Id = null!;
        Name = null!;
        Description = null!;
        Icon = null!;
        AbsolutePath = null!;
        Directory = null!;
        MetadataRelativePath = null!;
        ModuleCacheRelativePath = null!;
        LastUsedApplicationTemplateId = null!;
    }
    
    /// <summary>
    /// Create takes eleven positional arguments, nine of them strings, so swapped arguments such as
    /// directory and metadataRelativePath compile silently; each is assigned unchecked to the
    /// property of the same name.
    /// </summary>
    public static SolutionDTO Create(string id, string name, string description, string icon, IconType? iconType, string absolutePath, string directory, string metadataRelativePath, string moduleCacheRelativePath, string lastUsedApplicationTemplateId, int requiresMigration)
    {
        return new SolutionDTO
        {
            Id = id,
            Name = name,
            Description = description,
            Icon = icon,
            IconType = iconType,
            AbsolutePath = absolutePath,
            Directory = directory,
            MetadataRelativePath = metadataRelativePath,
            ModuleCacheRelativePath = moduleCacheRelativePath,
            LastUsedApplicationTemplateId = lastUsedApplicationTemplateId,
            RequiresMigration = requiresMigration
        };
    }

    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string Description { get; set; }

    [DataMember]
    public string Icon { get; set; }
    
    [DataMember]
    public IconType? IconType { get; set; }

    [DataMember]
    public string AbsolutePath { get; set; }
    
    [DataMember]
    public string Directory { get; set; }

    [DataMember]
    public string MetadataRelativePath { get; set; }

    [DataMember]
    public string ModuleCacheRelativePath { get; set; }

    [DataMember]
    public string LastUsedApplicationTemplateId { get; set; }
    
    [DataMember]
    public int RequiresMigration { get; set; }
}
