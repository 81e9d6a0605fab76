/*
 * Serializable summary of a solution for the home screen, with Id, name, icon and an optional icon
 * type filled by Create.
 */
using System.Runtime.Serialization;
using Mimedor.BralaVo.Common.Types;

namespace Mimedor.BralaVo.Agent.Contracts.SolutionService;

[DataContract]
public class HomeScreenSolutionDetailsDTO
{
    public HomeScreenSolutionDetailsDTO()
    {
        // The null-forgiving assignments only silence nullable warnings: the strings stay null
        // until Create or an initializer sets them, and IconType, being nullable, also starts as
        // null.
        Id = null!;
        Name = null!;
        Icon = null!;
    }
    
    public static HomeScreenSolutionDetailsDTO Create(string id, string name, string icon, IconType? iconType)
    {
        return new HomeScreenSolutionDetailsDTO
        {
            Id = id,
            Name = name,
            Icon = icon,
            IconType = iconType
        };
    }

    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string Icon { get; set; }

    [DataMember]
    public IconType? IconType { get; set; }
}
