/*
 * Models one property value of an applied stereotype and gives its owning stereotype a keyed
 * collection view over its properties. A value may be plain text, a single id, or a JSON array of
 * ids. ItemList can hold nested stereotypes, which lets a property carry a list of structured
 * items. ReplaceTargetIds handles each of these forms when ids are remapped after a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.Persistence;
using Mimedor.Utils;
using Newtonsoft.Json;

#nullable enable
namespace Mimedor.BralaVo.Agent.Persistence.Model.Common
{
    public class StereotypePropertyPersistable : IStereotypePropertyPersistable
    {
        /// <summary>
        /// The XML names differ from the property names: DefinitionId is stored in the name
        /// attribute, and Name in the display attribute.
        /// </summary>
        [XmlAttribute("name")]
        public string DefinitionId { get; set; }

        [XmlAttribute("display")]
        public string Name { get; set; }

        [XmlAttribute("value")]
        public string? Value { get; set; }

        [XmlAttribute("isActive")]
        public bool IsActive { get; set; } = true;

        [XmlArray("itemList")]
        [XmlArrayItem("item")]
        public List<StereotypePersistable>? ItemList { get; set; } = new List<StereotypePersistable>();

        /// <summary>
        /// The itemList element is written only when it has entries.
        /// </summary>
        public bool ShouldSerializeItemList()
        {
            return ItemList.Count > 0;
        }

        public override string ToString()
        {
            return $"StereotypePropertyPersistable: [{Name}]: [{Value}] (Active: {IsActive}) [{DefinitionId}]";
        }

        public void ReplaceTargetIds(IDictionary<string, IIdentifiablePersistable> copyMap)
        {
            if (copyMap.TryGetValue(DefinitionId, out var tempIdentifiable))
            {
                DefinitionId = tempIdentifiable.Id;
            }
            // A null Value is looked up as the empty string. If the whole Value is a key, it is
            // replaced outright. Otherwise, a value wrapped in brackets is parsed as a JSON string
            // array.
            if (copyMap.TryGetValue(Value ?? string.Empty, out tempIdentifiable))
            {
                Value = tempIdentifiable.Id;
            }
            else if (Value != null && Value.StartsWith("[") && Value.EndsWith("]"))
            {
                try
                {
                    // Example: Value ["a","x"], with "a" mapped to an item whose Id is "b",
                    // becomes ["b","x"]. Unmapped and null entries stay as they are, and the array
                    // is written back as compact JSON.
                    var ids = JsonConvert.DeserializeObject<string[]>(Value);
                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (ids[i] != null && copyMap.TryGetValue(ids[i], out tempIdentifiable))
                        {
                            ids[i] = tempIdentifiable.Id;
                        }
                    }
                    Value = JsonConvert.SerializeObject(ids);
                }
                catch (JsonException)
                {
                    // Not a JSON array of strings; the value is kept as it is.
                }
            }


            // Nested stereotypes remap their own ids and properties, so the walk reaches any
            // depth.
            foreach (var property in ItemList)
            {
                property.ReplaceTargetIds(copyMap);
            }
        }
    }

    /// <summary>
    /// Keyed view over a stereotype's property list. Add, Update and Remove change that list
    /// directly.
    /// </summary>
    internal class StereotypePropertyPersistableCollection : IStereotypePropertyPersistableCollection
    {
        private readonly List<StereotypePropertyPersistable> _properties;
        private readonly StereotypePersistable _parent;

        public StereotypePropertyPersistableCollection(StereotypePersistable parent, List<StereotypePropertyPersistable> properties)
        {
            _properties = properties;
            _parent = parent;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<IStereotypePropertyPersistable> GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        public bool Exists(string id)
        {
            return TryGet(id, out _);
        }

        /// <summary>
        /// Looks up by DefinitionId and returns the first match.
        /// </summary>
        public bool TryGet(string id, out IStereotypePropertyPersistable value)
        {
            value = _properties.FirstOrDefault(p => p.DefinitionId == id);
            return value != null;
        }

        public IStereotypePropertyPersistable Get(string id)
        {
            if (!TryGet(id, out var value))
            {
                throw new KeyNotFoundException($"No property found with id ({id}).");
            }

            return value;
        }

        /// <summary>
        /// The new property starts active. configure may change any field before the property is
        /// appended.
        /// </summary>
        public IStereotypePropertyPersistable Add(string id, string name, string value, Action<IStereotypePropertyPersistable> configure = null)
        {
            var property = new StereotypePropertyPersistable
            {
                DefinitionId = id,
                Name = name,
                Value = value,
                IsActive = true
            };
            if (configure != null)
            {
                configure(property);
            }

            _properties.Add(property);
            return property;
        }

        /// <summary>
        /// Throws KeyNotFoundException when the id is missing. The value is set before configure
        /// runs, so configure can still override it.
        /// </summary>
        public IStereotypePropertyPersistable Update(string id, string value, Action<IStereotypePropertyPersistable>? configure = null)
        {
            var property = Get(id);

            property.Value = value;

            if (configure != null)
            {
                configure(property);
            }

            return property;
        }

        public void Remove(string id)
        {
            var property = Get(id);

            Remove(property);
        }

        /// <summary>
        /// A property of another implementation type casts to null, and nothing is removed.
        /// </summary>
        public void Remove(IStereotypePropertyPersistable property)
        {
            _properties.Remove(property as StereotypePropertyPersistable);
        }
    }
}
