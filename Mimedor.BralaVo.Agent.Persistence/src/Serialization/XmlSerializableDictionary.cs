/*
 * Keeps items in a SortedDictionary keyed by each item's own Key while presenting them as a
 * collection of values. XmlSerializer therefore writes a plain list in key order, and callers get
 * keyed lookup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Mimedor.BralaVo.Agent.Persistence.Serialization
{
    public class XmlSerializableDictionary<TKey, TValue> : ICollection<TValue>
        where TValue : IHasKey<TKey>
    {
        public SortedDictionary<TKey, TValue> Dictionary { get; } = new SortedDictionary<TKey, TValue>();

        public XmlSerializableDictionary(ICollection<TValue> collection = null)
        {
            foreach (var item in collection ?? Enumerable.Empty<TValue>())
            {
                Add(item);
            }
        }

        public IEnumerator<TValue> GetEnumerator() => Dictionary.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => Dictionary.Values.GetEnumerator();

        /// <summary>
        /// A duplicate or null key throws from SortedDictionary.Add, including during construction.
        /// </summary>
        public void Add(TValue item) => Dictionary.Add(item.Key, item);

        public void Clear() => Dictionary.Clear();

        public bool Contains(TValue item) => Dictionary.Values.Contains(item);

        public void CopyTo(TValue[] array, int arrayIndex) => Dictionary.Values.CopyTo(array, arrayIndex);

        /// <summary>
        /// Removes whatever entry holds the item's key, even if that entry is a different object.
        /// </summary>
        public bool Remove(TValue item) => Dictionary.Remove(item.Key);

        public int Count => Dictionary.Count;

        public bool IsReadOnly => false;
    }
}
