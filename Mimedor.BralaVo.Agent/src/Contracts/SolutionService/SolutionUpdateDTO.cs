/*
 * Serializable input for editing a solution, carrying the same fields as SolutionCreateDTO except
 * the .gitignore flag.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Common.Types;

namespace Mimedor.BralaVo.Agent.Contracts.SolutionService;

[DataContract]
public class SolutionUpdateDTO
{
    /// <summary>
    /// The four strings start as null through the null-forgiving operator and IconType as null by
    /// default; Create overwrites all five at once.
    /// </summary>
    public SolutionUpdateDTO()
    {
        AbsolutePath = null!;
        Name = null!;
        Description = null!;
        Icon = null!;
    }
    
    public static SolutionUpdateDTO Create(string absolutePath, string name, string description, string icon, IconType? iconType)
    {
        return new SolutionUpdateDTO
        {
            AbsolutePath = absolutePath,
            Name = name,
            Description = description,
            Icon = icon,
            IconType = iconType
        };
    }

    [DataMember]
    public string AbsolutePath { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string Description { get; set; }

    [DataMember]
    public string Icon { get; set; }
    
    [DataMember]
    public IconType? IconType { get; set; }
}
