using System;
using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A live view over the module settings of one owner; changes made through it change the owner.
/// </summary>
public interface IModuleSettingPersistableCollection : IEnumerable<IModuleSettingPersistable>
{
    bool Exists(string id);
    bool TryGet(string id, out IModuleSettingPersistable value);
    IModuleSettingPersistable Get(string id);
    IModuleSettingPersistable Add(string id, ModuleSettingControlType controlType, string title, string module, string value, Action<IModuleSettingPersistable> configure = null);
    IModuleSettingPersistable Update(string id, string value, Action<IModuleSettingPersistable> configure = null);
    void Remove(string id);
    void Remove(IModuleSettingPersistable item);
}
