using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A live view over the associations of one owner; changes made through it change the owner.
/// </summary>
public interface IAssociationPersistableCollection : IEnumerable<IAssociationPersistable>
{
    bool Exists(string id);
    bool TryGet(string id, out IAssociationPersistable value);
    IAssociationPersistable Get(string id);
    IAssociationPersistable Add(IAssociationSettings settings, string sourceTypeId, string targetTypeId = null);
    void Remove(IAssociationPersistable item);
    void Remove(string id);
    void Update(string id, IAssociationPersistable item);
}
