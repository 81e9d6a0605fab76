using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A live view over the metadata entries of one owner; changes made through it change the owner.
/// </summary>
public interface IGenericMetadataPersistableCollection : IEnumerable<IGenericMetadataPersistable>
{
    bool Exists(string id);
    bool TryGet(string id, out IGenericMetadataPersistable value);
    IGenericMetadataPersistable Get(string id);
    IGenericMetadataPersistable Add(string key, string value);
    void Remove(IGenericMetadataPersistable item);
    void Remove(string id);
    IGenericMetadataPersistable Update(string key, string value);
}
