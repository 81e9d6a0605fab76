using System;
using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A live view over the stereotype property values of one owner; changes made through it change the owner.
/// </summary>
public interface IStereotypePropertyPersistableCollection : IEnumerable<IStereotypePropertyPersistable>
{
    bool Exists(string id);
    bool TryGet(string id, out IStereotypePropertyPersistable value);
    IStereotypePropertyPersistable Get(string id);
    IStereotypePropertyPersistable Add(string id, string name, string value, Action<IStereotypePropertyPersistable> configure = null);
    IStereotypePropertyPersistable Update(string id, string value, Action<IStereotypePropertyPersistable> configure = null);
    void Remove(string id);
    void Remove(IStereotypePropertyPersistable item);
}
