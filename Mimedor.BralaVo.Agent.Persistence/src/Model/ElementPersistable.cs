/*
 * Holds one model element as an XML record, with its stereotypes, traits, mappings, metadata, type
 * reference, optional diagram and a tree of nested child elements. Reading ChildElements stamps
 * IsChild and Parent onto every child, so children loaded from XML are linked to their parent the
 * first time the list is read. Load and SaveIfChanged add diagram handling to the base
 * persistence, using a "Diagrams" folder named by Id and found relative to DirectoryPath. The
 * explicit interface members wrap the element's own lists in adapters that change those same
 * lists. ReplaceTargetIds walks the whole tree, rewriting ids through a copy map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Mappings;
using Mimedor.Persistence;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    [XmlRoot("class")]
    public class ElementPersistable : PersistableBase<ElementPersistable>, IElementPersistable, IIdentifiablePersistable, Mimedor.Persistence.IElementPersistable
    {
        public const string FileExtension = "xml";

        /// <summary>
        /// Backing store for ChildElements; the parent links of its items are set only when the
        /// property getter runs.
        /// </summary>
        private List<ElementPersistable> _childElements = new List<ElementPersistable>();

        /// <summary>
        /// Builds a top-level element with a fresh GUID string, lower-cased, as its Id, and Display
        /// starting equal to Name.
        /// </summary>
        public static ElementPersistable Create(
            string specializationType,
            string specializationTypeId,
            string name,
            string parentId,
            string externalReference = null)
        {
            return new ElementPersistable
            {
                Id = Guid.NewGuid().ToString().ToLower(),
                SpecializationType = specializationType,
                SpecializationTypeId = specializationTypeId,
                Name = name,
                Display = name,
                ParentFolderId = parentId,
                ExternalReference = externalReference
            };
        }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("type")]
        public string SpecializationType { get; set; }

        [XmlAttribute("typeId")]
        public string SpecializationTypeId { get; set; }

        [XmlElement("comment")]
        public string Comment { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("display")]
        public string Display { get; set; }

        [XmlElement("externalReference")]
        public string ExternalReference { get; set; }

        [XmlElement("isAbstract")]
        public bool IsAbstract { get; set; }

        [XmlElement("isStatic")]
        public bool IsStatic { get; set; }

        /// <summary>
        /// XmlSerializer calls ShouldSerialize{Property} methods, so isStatic is written only when
        /// true; an absent element reads back as false.
        /// </summary>
        public bool ShouldSerializeIsStatic() => IsStatic;

        [XmlElement("value")]
        public string Value { get; set; }

        [XmlArray("genericTypes")]
        [XmlArrayItem("genericType")]
        public List<GenericType> GenericTypes { get; set; } = new();

        [XmlArray("traits")]
        [XmlArrayItem("trait")]
        public List<ImplementedTraitPersistable> Traits { get; set; } = new();

        /// <summary>
        /// Leaves out the traits element when the list is empty; on reading, the initializer keeps
        /// the list non-null.
        /// </summary>
        public bool ShouldSerializeTraits() => Traits.Any();

        [XmlArray("stereotypes")]
        [XmlArrayItem("stereotype")]
        public List<StereotypePersistable> Stereotypes { get; set; } = new();

        [XmlArray("mappings")]
        [XmlArrayItem("mapping")]
        public List<ElementToElementMappingPersistable> Mappings { get; set; } = new();

        public bool ShouldSerializeMappings() => Mappings.Any();

        [XmlArray("metadata")]
        [XmlArrayItem("entry")]
        public List<GenericMetadataPersistable> Metadata { get; set; } = new();

        [XmlElement("sort-children")]
        public Common.SortChildrenOptions? SortChildren { get; set; }

        public bool ShouldSerializeSortChildren() => SortChildren != null;

        /// <summary>
        /// Not written to XML; set from outside, and it decides whether Order is written.
        /// </summary>
        [XmlIgnore]
        public Common.SortChildrenOptions? SortedBy { get; set; }

        [XmlElement("order")]
        public int? Order { get; set; }

        /// <summary>
        /// Order is written only when it is set, the element is not a child, and SortedBy is
        /// neither name-based option. Example: Order 3, IsChild false, SortedBy null writes order;
        /// the same with SortByName leaves it out. IsChild is only true once the parent's
        /// ChildElements getter has run.
        /// </summary>
        public bool ShouldSerializeOrder() => Order != null && !IsChild && (SortedBy is not(Common.SortChildrenOptions.SortByName or Common.SortChildrenOptions.SortByTypeAndName));

        [XmlElement("typeReference")]
        public TypeReferencePersistable TypeReference { get; set; }

        [XmlElement("isMapped")]
        public bool IsMapped { get; set; }

        [XmlElement("mappedClass")]
        public BasicMappingModelPersistable Mapping { get; set; }

        /// <summary>
        /// XmlSerializer fills the list through this property, and each later read re-tags all
        /// children with IsChild and this element as Parent.
        /// </summary>
        [XmlArray("childElements")]
        [XmlArrayItem("childElement")]
        public List<ElementPersistable> ChildElements
        {
            get
            {
                foreach (var child in _childElements)
                {
                    child.IsChild = true;
                    child.Parent = this;
                }

                return _childElements;
            }
            // Assigning a list sets no parent links; they are set on the next read of the getter.
            set => _childElements = value;
        }

        /// <summary>
        /// Only the ChildElements getter sets this, so Delete uses it to choose between the
        /// parent-list path and the package path.
        /// </summary>
        [XmlIgnore]
        public bool IsChild { get; internal set; }

        [XmlIgnore]
        public IElementPersistable Parent { get; internal set; }

        /// <summary>
        /// Not serialized; Delete needs it on top-level elements to remove the element from
        /// Package.Classes.
        /// </summary>
        [XmlIgnore]
        public PackageModelPersistable Package { get; set; }

        [XmlElement("parentFolderId")]
        public string ParentFolderId { get; set; }

        [XmlElement("packageId")]
        public string PackageId { get; set; }

        [XmlElement("packageName")]
        public string PackageName { get; set; }

        [XmlElement("diagram")]
        public DiagramPersistable Diagram { get; set; }

        /// <summary>
        /// The base load runs first, so Id and Diagram are filled before the diagram path is built.
        /// If the element sits in a folder named "Classes" and a sibling Diagrams/{Id} folder
        /// exists, the diagram loads from there; otherwise it loads from Diagrams/{Id} two levels
        /// up. Example: DirectoryPath ".../Classes" with ".../Diagrams/{Id}" present uses that
        /// folder. Without a diagram nothing is loaded.
        /// </summary>
        public override void Load()
        {
            base.Load();
            if (Path.GetFileName(DirectoryPath) == "Classes" && Directory.Exists(Mimedor.BralaVo.CrossPlatform.IO.Path.Combine(DirectoryPath, "..", "Diagrams", Id)))
            {
                Diagram?.Load(Mimedor.BralaVo.CrossPlatform.IO.Path.Combine(DirectoryPath, "..", "Diagrams", Id));
            }
            else
            {
                Diagram?.Load(Mimedor.BralaVo.CrossPlatform.IO.Path.Combine(DirectoryPath, "..", "..", "Diagrams", Id));
            }
        }

        public void AddElement(ElementPersistable element)
        {
            ChildElements.Add(element);
            element.Parent = this;
            element.ParentFolderId = Id;
        }

        /// <summary>
        /// The element is saved through the base, then the diagram is saved to the two-levels-up
        /// Diagrams/{Id} folder. Any one-level-up Diagrams/{Id} folder is then deleted, so a later
        /// Load falls back to the two-up location. Returns true if either save happened; with no
        /// diagram only the base result counts.
        /// </summary>
        protected internal override bool SaveIfChanged(string absolutePath = null, bool logSave = false)
        {
            var result = base.SaveIfChanged(absolutePath, logSave);
            var saved = Diagram?.SaveIfChanged(Mimedor.BralaVo.CrossPlatform.IO.Path.Combine(DirectoryPath, "..", "..", "Diagrams", Id)) ?? false;

            if (Directory.Exists(Mimedor.BralaVo.CrossPlatform.IO.Path.Combine(DirectoryPath, "..", "Diagrams", Id)))
            {
                DeleteDirectory(Mimedor.BralaVo.CrossPlatform.IO.Path.Combine(DirectoryPath, "..", "Diagrams", Id));
            }

            return result || saved;
        }

        /// <summary>
        /// A child leaves only its parent's list and deletes nothing itself; a top-level element
        /// leaves its package's Classes and then runs the base delete. Parent, or Package, must be
        /// set for the matching branch.
        /// </summary>
        public override void Delete()
        {
            if (IsChild)
            {
                Parent.ChildElements.Remove(this);
            }
            else
            {
                Package.Classes.Remove(this);
                base.Delete();
            }
        }

        public override string ToString()
        {
            return $"[{Name} - {Id}] ({SpecializationType})";
        }

        /// <summary>
        /// Refuses a duplicate key, which keeps keys unique; GetMetadata and RemoveMetadata use
        /// Single lookups that would throw if duplicates existed.
        /// </summary>
        public void AddMetadata(string key, string value)
        {
            if (Metadata.Any(x => x.Key == key))
            {
                throw new Exception($"Metadata [{key}] already exists on element {this}");
            }
            Metadata.Add(new GenericMetadataPersistable
            {
                Key = key,
                Value = value
            });
        }

        public bool HasMetadata(string key)
        {
            return Metadata.Any(x => x.Key == key);
        }

        public string GetMetadata(string key)
        {
            // Returns null when the key is absent.
            return Metadata.SingleOrDefault(x => x.Key == key)?.Value;
        }

        /// <summary>
        /// Throws when no entry has the key, then removes the one entry with that key.
        /// </summary>
        public void RemoveMetadata(string key, string value)
        {
            if (Metadata.All(x => x.Key != key))
            {
                throw new Exception($"Metadata [{key}] doesn't exists on element {this}");
            }
            Metadata.Remove(Metadata.Single(x => x.Key == key));
        }

        /// <summary>
        /// Starts with this element's own package, then adds those of its type reference,
        /// stereotypes and children, reaching every level of the tree. Distinct uses
        /// ReferencedPackageInfo equality to merge repeats.
        /// </summary>
        public IReadOnlyCollection<ReferencedPackageInfo> GetActualReferencedPackages()
        {
            return new[]
            {
                new ReferencedPackageInfo(this.PackageId, this.PackageName)
            }
            .Concat(TypeReference?.GetActualReferencedPackages() ?? [])
            .Concat(Stereotypes.SelectMany(x => x.GetActualReferencedPackages()))
            .Concat(ChildElements.SelectMany(x => x.GetActualReferencedPackages()))
            .Distinct()
            .ToArray();
        }

        /// <summary>
        /// Each read makes a new wrapper over the same list, so adding or removing through it
        /// changes this element.
        /// </summary>
        ITraitPersistableCollection Mimedor.Persistence.IElementPersistable.Traits => new TraitPersistableCollection(this, Traits);
        /// <summary>
        /// Null stays null; other values are converted between the internal and SDK enums.
        /// </summary>
        Mimedor.Persistence.SortChildrenOptions? Mimedor.Persistence.IElementPersistable.SortChildren { get => SortChildren?.ToSdk(); set => SortChildren = value?.ToInternal(); }
        Mimedor.Persistence.SortChildrenOptions? Mimedor.Persistence.IElementPersistable.SortedBy { get => SortedBy?.ToSdk(); set => SortedBy = value?.ToInternal(); }
        Mimedor.Persistence.IElementPersistable Mimedor.Persistence.IElementPersistable.Parent => Parent as Mimedor.Persistence.IElementPersistable;
        IStereotypePersistableCollection Mimedor.Persistence.IElementPersistable.Stereotypes => new StereotypePersistableCollection(this, Stereotypes);
        IGenericMetadataPersistableCollection Mimedor.Persistence.IElementPersistable.Metadata => new GenericMetadataPersistable.GenericMetadataPersistableCollection(this, Metadata);
        IGenericTypePersistableCollection Mimedor.Persistence.IElementPersistable.GenericTypes => new GenericTypePersistableCollection(this, GenericTypes);
        /// <summary>
        /// The setter casts, so a reference that is not a TypeReferencePersistable is stored as
        /// null.
        /// </summary>
        ITypeReferencePersistable Mimedor.Persistence.IElementPersistable.TypeReference { get => TypeReference; set => TypeReference = value as TypeReferencePersistable; }
        IBasicMappingModelPersistable Mimedor.Persistence.IElementPersistable.Mapping => Mapping;
        IElementPersistableCollection Mimedor.Persistence.IElementPersistable.ChildElements => new ElementPersistableCollection(this, ChildElements);
        IEnumerable<IElementToElementMappingPersistable> Mimedor.Persistence.IElementPersistable.Mappings => Mappings;
        IPackageModelPersistable Mimedor.Persistence.IElementPersistable.Package => Package;

        /// <summary>
        /// Adapter that exposes a child-element list by id; it works on the list it is given and
        /// keeps no copy.
        /// </summary>
        internal class ElementPersistableCollection : IElementPersistableCollection
        {
            private readonly IList<ElementPersistable> _list;
            private readonly object _parent;

            public ElementPersistableCollection(object parent, IList<ElementPersistable> list)
            {
                _list = list;
                _parent = parent;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

            public IEnumerator<Mimedor.Persistence.IElementPersistable> GetEnumerator() => _list.GetEnumerator();

            public bool Exists(string id)
            {
                return TryGet(id, out _);
            }

            public bool TryGet(string id, out Mimedor.Persistence.IElementPersistable value)
            {
                // Returns the first element whose Id matches, or null, making TryGet false.
                value = _list.FirstOrDefault(p => p.Id == id);
                return value != null;
            }
            
            public Mimedor.Persistence.IElementPersistable Get(string id)
            {
                if (!TryGet(id, out var result))
                {
                    throw new KeyNotFoundException($"Element [{id}] doesn't exists on element {_parent}");
                }
                return result;
            }

            /// <summary>
            /// Throws if the list already holds the given id; otherwise builds the element through
            /// Create and appends it. Parent links are set on the next read of the owner's
            /// ChildElements.
            /// </summary>
            public Mimedor.Persistence.IElementPersistable Add(string id, string specializationType, string specializationTypeId, string name, string parentId, string externalReference = null)
            {
                if (_list.Any(x => x.Id == id))
                {
                    throw new Exception($"Element [{id}] already exists on element {this}");
                }
                var newElement = Create(specializationType, specializationTypeId, name, parentId, externalReference);
                _list.Add(newElement);
                return newElement;
            }
            
            public void Remove(Mimedor.Persistence.IElementPersistable element)
            {
                // An object that is not an ElementPersistable casts to null, and nothing is
                // removed.
                _list.Remove(element as ElementPersistable);
            }
            
            public void Remove(string id)
            {
                if (!TryGet(id, out var value))
                {
                    throw new Exception($"Element [ {id}] doesn't exists on element {this}");
                }
                Remove(value);
            }

            /// <summary>
            /// Finds the element object's own position in the list and throws if it is absent; id
            /// only appears in the exception message.
            /// </summary>
            public void Update(string id, Mimedor.Persistence.IElementPersistable element)
            {
                var index = _list.IndexOf(element as ElementPersistable);
                if (index == -1)
                {
                    throw new Exception($"Element [ {id}] doesn't exists on element {this}");
                }
                _list[index] = element as ElementPersistable;
            }
        }

        /// <summary>
        /// copyMap maps an original id to its copy, and each matching id is swapped for the copy's
        /// Id. Example: with "a" mapped to a copy whose Id is "b", ParentFolderId "a" becomes "b".
        /// Value and metadata values are treated as possible ids and swapped only when found.
        /// </summary>
        public void ReplaceTargetIds(IDictionary<string, IIdentifiablePersistable> copyMap)
        {
            if (copyMap.TryGetValue(ParentFolderId, out var target))
            {
                ParentFolderId = target.Id;
            }
            if (Value != null && copyMap.TryGetValue(Value, out target))
            {
                Value = target.Id;
            }
            TypeReference?.ReplaceTargetIds(copyMap);
            Diagram?.ReplaceTargetIds(copyMap);
            foreach (var stereotype in Stereotypes)
            {
                stereotype.ReplaceTargetIds(copyMap);
            }
            if (Mapping != null)
            {
                foreach (var mapped in Mapping.Path)
                {
                    if (copyMap.TryGetValue(mapped.Id, out target))
                    {
                        mapped.Id = target.Id;
                    }
                    // A null package id is looked up as the empty string, so no null key is
                    // passed.
                    if (copyMap.TryGetValue(mapped.TypeReference?.TypePackageId ?? string.Empty, out target))
                    {
                        mapped.TypeReference.TypePackageId = target.Id;
                    }
                }
            }
            foreach (var mapping in Mappings)
            {
                mapping.ReplaceTargetIds(copyMap);
            }
            foreach (var metadata in Metadata)
            {
                if (metadata.Value != null && copyMap.TryGetValue(metadata.Value, out target))
                {
                    metadata.Value = target.Id;
                }
            }
            // Recursion gives every descendant the same rewrite.
            foreach (var child in ChildElements)
            {
                child.ReplaceTargetIds(copyMap);
            }
        }
    }
}
