using System;
using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A live view over the module setting groups of one owner; changes made through it change the owner.
/// </summary>
public interface IApplicationModuleSettingsPersistableCollection : IEnumerable<IApplicationModuleSettingsPersistable>
{
    bool Exists(string id);
    bool TryGet(string id, out IApplicationModuleSettingsPersistable value);
    IApplicationModuleSettingsPersistable Get(string id);
    IApplicationModuleSettingsPersistable Add(string id, string title, string module, Action<IApplicationModuleSettingsPersistable> configure = null);
    IApplicationModuleSettingsPersistable Update(string id, string title, Action<IApplicationModuleSettingsPersistable> configure = null);
    void Remove(string id);
    void Remove(IApplicationModuleSettingsPersistable item);
}
