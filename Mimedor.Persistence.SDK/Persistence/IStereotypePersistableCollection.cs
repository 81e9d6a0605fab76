using System;
using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A live view over the applied stereotypes of one owner; changes made through it change the owner.
/// </summary>
public interface IStereotypePersistableCollection : IEnumerable<IStereotypePersistable>
{
    bool Exists(string id);
    bool TryGet(string id, out IStereotypePersistable value);
    IStereotypePersistable Get(string id);
    IStereotypePersistable Add(string definitionId, string name, string definitionPackageId, string definitionPackageName, Action<IStereotypePersistable> configure = null);
    void Remove(string id);
    void Remove(IStereotypePersistable item);
}
