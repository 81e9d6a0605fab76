/*
 * Models a stereotype applied to an element: which definition and package it comes from, and its
 * property values. Code reaches the properties through the IStereotypePersistable interface, which
 * wraps the same backing list in a StereotypePropertyPersistableCollection. Lists of applied
 * stereotypes are exposed the same way through StereotypePersistableCollection. ReplaceTargetIds
 * walks the stereotype, its properties and their nested item lists to remap ids after a copy.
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
    [XmlRoot("stereotype")]
    public class StereotypePersistable : IStereotypePersistable
    {
        [XmlAttribute("stereotypeDefinitionId")]
        public string DefinitionId { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("comment")]
        public string? Comment { get; set; }

        [XmlElement("addedByDefault")]
        public bool AddedByDefault { get; set; }
        
        [XmlElement("definitionPackageName")]
        public string? DefinitionPackageName { get; set; }

        [XmlElement("definitionPackageId")]
        public string DefinitionPackageId { get; set; }

        [XmlArray("properties")]
        [XmlArrayItem("property")]
        public List<StereotypePropertyPersistable>? Properties { get; set; }

        public override string ToString()
        {
            return $"{Name} - (DefinitionId: {DefinitionId})";
        }

        public IReadOnlyCollection<ReferencedPackageInfo> GetActualReferencedPackages()
        {
            return new HashSet<ReferencedPackageInfo>()
            {
                new ReferencedPackageInfo(DefinitionPackageId, DefinitionPackageName)
            };
        }

        /// <summary>
        /// Creates the Properties list on first access when it is null, so additions made through
        /// the returned wrapper land in this object's list. Each access builds a new wrapper over
        /// that same list.
        /// </summary>
        IStereotypePropertyPersistableCollection IStereotypePersistable.Properties => new StereotypePropertyPersistableCollection(this, Properties ?? (Properties = new List<StereotypePropertyPersistable>()));
        
        /// <summary>
        /// Remaps the definition id and the definition package id when they are found in copyMap.
        /// Each property then remaps itself, which recurses into nested stereotypes in item lists.
        /// A null Properties list is treated as empty.
        /// </summary>
        public void ReplaceTargetIds(IDictionary<string, IIdentifiablePersistable> copyMap)
        {
            if (copyMap.TryGetValue(DefinitionId, out var tempIdentifiable))
            {
                DefinitionId = tempIdentifiable.Id;
            }
            if (copyMap.TryGetValue(DefinitionPackageId, out tempIdentifiable))
            {
                DefinitionPackageId = tempIdentifiable.Id;
            }

            foreach (var stereotypeProperty in Properties ?? new List<StereotypePropertyPersistable>())
            {
                stereotypeProperty.ReplaceTargetIds(copyMap);
            }
        }
    }

    /// <summary>
    /// Interface view over a list owned by its caller. Any change made through it changes that list
    /// directly.
    /// </summary>
    internal class StereotypePersistableCollection : IStereotypePersistableCollection
    {
        private readonly List<StereotypePersistable> _list;
        private readonly object _parent;

        public StereotypePersistableCollection(object parent, List<StereotypePersistable> list)
        {
            _list = list;
            _parent = parent;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<IStereotypePersistable> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        public bool Exists(string id)
        {
            return TryGet(id, out _);
        }

        /// <summary>
        /// Matches on DefinitionId. When ids are duplicated, the first one in the list wins.
        /// </summary>
        public bool TryGet(string id, out IStereotypePersistable value)
        {
            value = _list.FirstOrDefault(p => p.DefinitionId == id);
            return value != null;
        }

        /// <summary>
        /// Throws KeyNotFoundException when no stereotype has the given definition id.
        /// </summary>
        public IStereotypePersistable Get(string id)
        {
            if (!TryGet(id, out var value))
            {
                throw new KeyNotFoundException($"No property found with id ({id}).");
            }

            return value;
        }

        /// <summary>
        /// configure runs before the stereotype is appended, so it sees the new object while the
        /// list does not yet contain it.
        /// </summary>
        public IStereotypePersistable Add(string definitionId, string name, string definitionPackageId, string definitionPackageName, Action<IStereotypePersistable> configure = null)
        {
            var stereotype = new StereotypePersistable
            {
                DefinitionId = definitionId,
                Name = name,
                DefinitionPackageId = definitionPackageId,
                DefinitionPackageName = definitionPackageName,
            };
            
            if (configure != null)
            {
                configure(stereotype);
            }

            _list.Add(stereotype);
            return stereotype;
        }

        public void Remove(string id)
        {
            var stereotype = Get(id);

            Remove(stereotype);
        }

        /// <summary>
        /// An object of another IStereotypePersistable type casts to null, and nothing is removed.
        /// </summary>
        public void Remove(IStereotypePersistable property)
        {
            _list.Remove(property as StereotypePersistable);
        }
    }
}
