using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A live view over the traits of one owner; changes made through it change the owner.
/// </summary>
public interface ITraitPersistableCollection : IEnumerable<IImplementedTraitPersistable>
{
    bool Exists(string id);
    bool TryGet(string id, out IImplementedTraitPersistable value);
    IImplementedTraitPersistable Get(string id);
    IImplementedTraitPersistable Add(string traitId, string name);
    void Remove(string id);
    void Remove(IImplementedTraitPersistable item);
}
