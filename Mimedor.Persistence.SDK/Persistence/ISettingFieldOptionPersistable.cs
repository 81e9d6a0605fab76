namespace Mimedor.Persistence;

/// <summary>
/// One option of a select-type setting.
/// </summary>
public interface ISettingFieldOptionPersistable
{
}
