namespace Mimedor.Configuration;

/// <summary>
/// The user's own settings by group.
/// </summary>
public interface IUserSettingsProvider
{
    string MimedorOpenAIApiKey { get; }
    IGroupSettings GetGroup(string groupId);
    ISetting GetSetting(string groupId, string settingId);
}
