/*
 * Adapts a parent element's list of GenericType to the SDK's IGenericTypePersistableCollection and
 * edits that list in place.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model;

internal class GenericTypePersistableCollection : IGenericTypePersistableCollection
{
    private readonly List<GenericType> _list;
    private readonly ElementPersistable _parent;

    public GenericTypePersistableCollection(ElementPersistable parent, List<GenericType> list)
    {
        _list = list;
        _parent = parent;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<IGenericTypePersistable> GetEnumerator()
    {
        return _list.GetEnumerator();
    }

    public bool Exists(string id)
    {
        return TryGet(id, out var _);
    }

    public bool TryGet(string id, out IGenericTypePersistable value)
    {
        // Returns the first match. Add does not check for an existing id, so a duplicate added
        // later is shadowed by the earlier entry.
        value = _list.FirstOrDefault(p => p.Id == id);
        return value != null;
    }

    public IGenericTypePersistable Get(string id)
    {
        if (!TryGet(id, out var genericType))
            throw new KeyNotFoundException($"No property found with id ({id}).");

        return genericType;
    }

    public IGenericTypePersistable Add(string id, string name)
    {
        var genericType = new GenericType { Id = id, Name = name };
        _list.Add(genericType);
        return genericType;
    }

    /// <summary>
    /// Renames in place. Get throws KeyNotFoundException when the id is absent, as Remove by id
    /// also does.
    /// </summary>
    public IGenericTypePersistable Update(string id, string name)
    {
        var genericType = Get(id);
        genericType.Name = name;
        return genericType;
    }

    public void Remove(string id)
    {
        var genericType = Get(id);
        Remove(genericType);
    }

    /// <summary>
    /// Unlike removal by id, this returns quietly when the item is not in the list or is not a
    /// GenericType.
    /// </summary>
    public void Remove(IGenericTypePersistable property)
    {
        _list.Remove(property as GenericType);
    }
}
