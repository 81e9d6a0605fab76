namespace Mimedor.Configuration;

/// <summary>
/// A group of settings an application or user has for a module.
/// </summary>
public interface IGroupSettings
{
    string Id { get; }
    string Title { get; }
    /// <summary>
    /// Null when the group has no such setting.
    /// </summary>
    ISetting GetSetting(string settingId);
}
