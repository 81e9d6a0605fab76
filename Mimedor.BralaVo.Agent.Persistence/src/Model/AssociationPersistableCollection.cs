/*
 * Adapts a list of AssociationPersistable owned by a parent object to the SDK's
 * IAssociationPersistableCollection. Lookups scan the list for the first item with a matching Id.
 * All changes go straight into the wrapped list, so the parent sees them. The parent is kept only
 * to name it in the Get error message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model;

internal class AssociationPersistableCollection : IAssociationPersistableCollection
{
    private readonly IList<AssociationPersistable> _list;
    private readonly object _parent;

    public AssociationPersistableCollection(object parent, IList<AssociationPersistable> list)
    {
        _list = list;
        _parent = parent;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<IAssociationPersistable> GetEnumerator()
    {
        return _list.GetEnumerator();
    }

    public bool Exists(string id)
    {
        return TryGet(id, out var _);
    }

    public bool TryGet(string id, out IAssociationPersistable value)
    {
        value = _list.FirstOrDefault(p => p.Id == id);
        return value != null;
    }

    public IAssociationPersistable Get(string id)
    {
        if (!TryGet(id, out var association))
            throw new KeyNotFoundException($"Element [{id}] doesn't exists on element {_parent}");

        return association;
    }

    public IAssociationPersistable Add(IAssociationSettings settings, string sourceTypeId, string targetTypeId = null)
    {
        // Ids are lower-case GUIDs. The source end gets the reversed id and the target end gets
        // the id itself, matching AssociationPersistable.Load.
        var id = System.Guid.NewGuid().ToString().ToLower();
        // Only the target end's type reference is created navigable. targetTypeId defaults to null
        // and is passed to TypeReferencePersistable.Create as is.
        var association = new AssociationPersistable
        {
            Id = id,
            AssociationType = settings.SpecializationType,
            AssociationTypeId = settings.SpecializationTypeId,
            SourceEnd = new AssociationEndPersistable
            {
                Id = new string(id.Reverse().ToArray()),
                SpecializationType = settings.SourceEnd.SpecializationType,
                SpecializationTypeId = settings.SourceEnd.SpecializationTypeId,
                TypeReference = TypeReferencePersistable.Create(sourceTypeId)
            },
            TargetEnd = new AssociationEndPersistable
            {
                Id = id,
                SpecializationType = settings.TargetEnd.SpecializationType,
                SpecializationTypeId = settings.TargetEnd.SpecializationTypeId,
                TypeReference = TypeReferencePersistable.Create(targetTypeId, isNavigable: true)
            }
        };

        _list.Add(association);
        return association;
    }

    public void Remove(IAssociationPersistable element)
    {
        _list.Remove(element as AssociationPersistable);
    }

    public void Remove(string id)
    {
        // Unlike Get, a missing id here raises a plain Exception rather than KeyNotFoundException.
        if (!TryGet(id, out var element))
            throw new Exception($"Element [ {id}] doesn't exists on element {this}");

        Remove(element);
    }

    public void Update(string id, IAssociationPersistable element)
    {
        // The slot is found by the element's own reference; id is used only in the error message.
        var index = _list.IndexOf(element as AssociationPersistable);

        if (index == -1)
            throw new Exception($"Element [ {id}] doesn't exists on element {this}");

        _list[index] = element as AssociationPersistable;
    }
}
