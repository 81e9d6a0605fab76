using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A live view over the generic types of one owner; changes made through it change the owner.
/// </summary>
public interface IGenericTypePersistableCollection : IEnumerable<IGenericTypePersistable>
{
    bool Exists(string id);
    bool TryGet(string id, out IGenericTypePersistable value);
    IGenericTypePersistable Get(string id);
    IGenericTypePersistable Add(string id, string name);
    IGenericTypePersistable Update(string id, string name);
    void Remove(string id);
    void Remove(IGenericTypePersistable item);
}
