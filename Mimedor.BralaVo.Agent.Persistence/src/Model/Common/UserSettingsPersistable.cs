using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Settings;
using Mimedor.BralaVo.Agent.Persistence.Serialization;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common;

/// <summary>
/// The user's own settings, kept in the roaming application data folder: tool locations, IDE
/// preferences, admin settings and the user-level module setting groups.
/// </summary>
[XmlRoot("userSettings")]
public class UserSettingsPersistable : PersistableBase<UserSettingsPersistable>, IUserSettingsPersistable
{
    public const string FileName = "mimedor.user.config";

    /// <summary>
    /// Reads the user's settings, or returns an unsaved empty instance whose AbsolutePath points
    /// at the file when it does not exist yet.
    /// </summary>
    public static UserSettingsPersistable LoadFromAppData()
    {
        var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Mimedor Architect", FileName);
        if (!FileSystem.Exists(file))
        {
            return new UserSettingsPersistable { AbsolutePath = file };
        }

        return XmlSerializationHelper.LoadFromFile<UserSettingsPersistable>(file);
    }

    [XmlElement("defaultApplicationLocation")]
    public string DefaultApplicationLocation { get; set; }

    [XmlElement("diffToolExecutable")]
    public string DiffToolExecutable { get; set; }

    [XmlElement("diffToolArguments")]
    public string DiffToolArguments { get; set; }

    [XmlElement("openInIde")]
    public OpenInIdeSettings OpenInIde { get; set; }

    [XmlElement("adminSettings")]
    public AdminSettings AdminSettings { get; set; }

    [XmlArray("settingGroups")]
    [XmlArrayItem("group")]
    public List<ApplicationModuleSettingsPersistable> SettingGroups { get; set; } = new();

    /// <summary>
    /// Sets the values of the group's settings found in <paramref name="settingsValues"/>; other
    /// settings keep their values. Throws unless exactly one group has the id.
    /// </summary>
    public void UpdateSettingsValues(string moduleSettingsConfigId, IDictionary<string, string> settingsValues)
    {
        var settingsGroup = SettingGroups.Single(x => x.Id == moduleSettingsConfigId);
        foreach (var setting in settingsGroup.Settings)
        {
            if (settingsValues.TryGetValue(setting.Id, out var value))
            {
                setting.Value = value;
            }
        }
    }

    /// <summary>
    /// Adds the groups that are new and replaces those already held, keeping the user's value of
    /// each setting that is still declared, then saves.
    /// </summary>
    public void AddOrUpdatedModuleSettings(List<ApplicationModuleSettingsPersistable> moduleSettings)
    {
        foreach (var group in moduleSettings)
        {
            var existing = SettingGroups.SingleOrDefault(x => x.Id == group.Id);
            if (existing == null)
            {
                SettingGroups.Add(group);
                continue;
            }

            foreach (var setting in group.Settings)
            {
                var existingSetting = existing.Settings.SingleOrDefault(x => x.Id == setting.Id);
                if (existingSetting != null)
                {
                    setting.Value = existingSetting.Value;
                }
            }

            SettingGroups[SettingGroups.IndexOf(existing)] = group;
        }

        Save();
    }

    /// <summary>
    /// Will save to <see cref="PersistableBase{T}.AbsolutePath"/>
    /// </summary>
    public void Save()
    {
        SaveIfChanged();
    }
}
