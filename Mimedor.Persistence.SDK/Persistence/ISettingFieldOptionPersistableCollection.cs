using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A live view over the setting options of one owner; changes made through it change the owner.
/// </summary>
public interface ISettingFieldOptionPersistableCollection : IEnumerable<ISettingFieldOptionPersistable>
{
    ISettingFieldOptionPersistable Add(string description, string value);
    void Remove(ISettingFieldOptionPersistable item);
}
