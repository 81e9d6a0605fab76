/*
 * Stores one metadata entry as key and value XML attributes. The nested collection gives keyed
 * access to the element's own metadata list: Add refuses duplicate keys, and lookups return the
 * first entry with the key. Every change goes straight into the list it was given, so the owning
 * element sees it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.Persistence;

namespace Mimedor.BralaVo.Agent.Persistence.Model;

public class GenericMetadataPersistable : IGenericMetadataPersistable
{
    [XmlAttribute("key")]
    public string Key { get; set; }

    [XmlAttribute("value")]
    public string Value { get; set; }

    public override string ToString()
    {
        return $"[{Key} - {Value}]";
    }

    /// <summary>
    /// Wraps the list it is given, keeps no copy, and uses the parent only in error messages.
    /// </summary>
    internal class GenericMetadataPersistableCollection : IGenericMetadataPersistableCollection
    {
        private readonly List<GenericMetadataPersistable> _list;
        private readonly object _parent;

        public GenericMetadataPersistableCollection(object parent, List<GenericMetadataPersistable> list)
        {
            _list = list;
            _parent = parent;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public IEnumerator<IGenericMetadataPersistable> GetEnumerator() => _list.GetEnumerator();

        public bool Exists(string id)
        {
            return TryGet(id, out _);
        }

        public bool TryGet(string key, out IGenericMetadataPersistable value)
        {
            // Returns the first entry with the key, or null, making TryGet false.
            value = _list.FirstOrDefault(p => p.Key == key);
            return value != null;
        }

        public IGenericMetadataPersistable Get(string key)
        {
            if (!TryGet(key, out var result))
            {
                throw new KeyNotFoundException($"Metadata [{key}] doesn't exists on element {_parent}");
            }
            return result;
        }

        /// <summary>
        /// Throws on an existing key, then appends a new entry and returns it.
        /// </summary>
        public IGenericMetadataPersistable Add(string key, string value)
        {
            if (_list.Any(x => x.Key == key))
            {
                throw new Exception($"Metadata [{key}] already exists on element {this}");
            }
            var newMetadata = new GenericMetadataPersistable
            {
                Key = key,
                Value = value
            };
            _list.Add(newMetadata);
            return newMetadata;
        }

        public void Remove(IGenericMetadataPersistable metadata)
        {
            // An object of another type casts to null, and nothing is removed.
            _list.Remove(metadata as GenericMetadataPersistable);
        }

        public void Remove(string key)
        {
            if (!TryGet(key, out var value))
            {
                throw new Exception($"Metadata [{key}] doesn't exists on element {this}");
            }
            Remove(value);
        }

        /// <summary>
        /// Get throws KeyNotFoundException for a missing key; otherwise the entry's Value is
        /// changed in place and the same entry is returned.
        /// </summary>
        public IGenericMetadataPersistable Update(string key, string value)
        {
            var metadata = Get(key);
            metadata.Value = value;
            return metadata;
        }
    }
}
