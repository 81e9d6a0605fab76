namespace Mimedor.Persistence;

/// <summary>
/// The user's own settings, kept in the roaming application data folder.
/// </summary>
public interface IUserSettingsPersistable
{
}
