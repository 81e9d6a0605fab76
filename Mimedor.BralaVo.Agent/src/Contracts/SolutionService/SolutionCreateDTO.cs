/*
 * Serializable input for creating a solution: target path, name, description, icon, optional icon
 * type and a flag about .gitignore entries, all set together by Create.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Common.Types;

namespace Mimedor.BralaVo.Agent.Contracts.SolutionService;

[DataContract]
public class SolutionCreateDTO
{
    public SolutionCreateDTO()
    {
        AbsolutePath = null!;
        Name = null!;
        Description = null!;
        Icon = null!;
    }
    
    /// <summary>
    /// The four leading parameters are all strings, so the compiler cannot catch a swap of
    /// absolutePath, name, description or icon; pass them in declared order.
    /// </summary>
    public static SolutionCreateDTO Create(string absolutePath, string name, string description, string icon, IconType? iconType, bool setGitIgnoreEntries)
    {
        return new SolutionCreateDTO
        {
            AbsolutePath = absolutePath,
            Name = name,
            Description = description,
            Icon = icon,
            IconType = iconType,
            SetGitIgnoreEntries = setGitIgnoreEntries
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

    [DataMember]
    public bool SetGitIgnoreEntries { get; set; }
}
