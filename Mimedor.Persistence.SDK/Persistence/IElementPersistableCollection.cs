using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A live view over the elements of one owner; changes made through it change the owner.
/// </summary>
public interface IElementPersistableCollection : IEnumerable<IElementPersistable>
{
    bool Exists(string id);
    bool TryGet(string id, out IElementPersistable value);
    IElementPersistable Get(string id);
    IElementPersistable Add(string id, string specializationType, string specializationTypeId, string name, string parentId, string externalReference = null);
    void Remove(IElementPersistable item);
    void Remove(string id);
    void Update(string id, IElementPersistable item);
}
