/*
 * Serializable aggregate of a user's settings: asset repositories, a default application location,
 * the diff tool command, IDE settings, per-application module setting groups and admin settings,
 * all assembled by Create.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Contracts.AssetRepositoryService;

namespace Mimedor.BralaVo.Agent.Contracts.UserSettingsService;

[DataContract]
public class UserSettingsDTO
{
    /// <summary>
    /// All seven reference-typed properties, both lists included, start as null here, so code using
    /// a default-constructed instance must null-check before iterating Repositories or
    /// SettingGroups.
    /// </summary>
    public UserSettingsDTO()
    {
        Repositories = null!;
        DefaultApplicationLocation = null!;
        DiffToolExecutable = null!;
        DiffToolArguments = null!;
        OpenInIde = null!;
        SettingGroups = null!;
        AdminSettings = null!;
    }
    
    /// <summary>
    /// Create assigns the lists and nested DTOs by reference, so mutating a passed list afterwards
    /// also changes this object; nothing is checked for null.
    /// </summary>
    public static UserSettingsDTO Create(List<AssetRepositoryDTO> repositories, string defaultApplicationLocation, string diffToolExecutable, string diffToolArguments, OpenInIdeSettingsDto openInIde, List<ApplicationModuleSettingsDTO> settingGroups, AdminSettingsDTO adminSettings)
    {
        return new UserSettingsDTO
        {
            Repositories = repositories,
            DefaultApplicationLocation = defaultApplicationLocation,
            DiffToolExecutable = diffToolExecutable,
            DiffToolArguments = diffToolArguments,
            OpenInIde = openInIde,
            SettingGroups = settingGroups,
            AdminSettings = adminSettings
        };
    }
    
    [DataMember]
    public List<AssetRepositoryDTO> Repositories { get; set; }
    
    [DataMember]
    public string DefaultApplicationLocation { get; set; }

    [DataMember]
    public string DiffToolExecutable { get; set; }

    [DataMember]
    public string DiffToolArguments { get; set; }

    [DataMember]
    public OpenInIdeSettingsDto OpenInIde { get; set; }
    
    [DataMember]
    public List<ApplicationModuleSettingsDTO> SettingGroups { get; set; }

    [DataMember]
    public AdminSettingsDTO AdminSettings { get; set; }
}
