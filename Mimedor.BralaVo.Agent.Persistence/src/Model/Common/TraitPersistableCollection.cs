/*
 * Wraps a list supplied by the caller so implemented traits can be found, added and removed by id.
 * Every change goes straight into that same list reference. Lookups scan in order and return the
 * first match, Add throws on a duplicate id, and removing by an unknown id throws
 * KeyNotFoundException.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    internal class TraitPersistableCollection : ITraitPersistableCollection
    {
        private readonly List<ImplementedTraitPersistable> _list;
        private readonly object _parent;

        public TraitPersistableCollection(object parent, List<ImplementedTraitPersistable> list)
        {
            _list = list;
            _parent = parent;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public IEnumerator<IImplementedTraitPersistable> GetEnumerator() => _list.GetEnumerator();
        public bool Exists(string id)
        {
            return TryGet(id, out _);
        }

        public bool TryGet(string id, out IImplementedTraitPersistable value)
        {
            // Ids are compared with ordinal string equality, so "A" and "a" are different traits.
            value = _list.FirstOrDefault(p => p.Id == id);
            return value != null;
        }

        public IImplementedTraitPersistable Get(string traitId)
        {
            if (!TryGet(traitId, out var result))
            {
                throw new KeyNotFoundException($"No trait found with id ({traitId}).");
            }

            return result;
        }

        public IImplementedTraitPersistable Add(string traitId, string name)
        {
            var trait = new ImplementedTraitPersistable { Id = traitId, Name = name };
            // The duplicate check throws before the list is touched, so a failed Add leaves the
            // collection unchanged.
            if (Exists(traitId))
            {
                throw new System.Exception($"Trait already exists with id ({traitId})");
            }

            _list.Add(trait);
            return trait;
        }

        public void Remove(string id)
        {
            var trait = Get(id);
            Remove(trait);
        }

        public void Remove(IImplementedTraitPersistable property)
        {
            // List.Remove drops the first element equal to the argument and does nothing when none
            // is found.
            _list.Remove(property as ImplementedTraitPersistable);
        }
    }
}
