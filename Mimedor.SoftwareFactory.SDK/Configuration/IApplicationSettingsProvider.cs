namespace Mimedor.Configuration;

/// <summary>
/// The application's module settings by group.
/// </summary>
public interface IApplicationSettingsProvider
{
    IGroupSettings GetGroup(string groupId);
    ISetting GetSetting(string groupId, string settingId);
}
