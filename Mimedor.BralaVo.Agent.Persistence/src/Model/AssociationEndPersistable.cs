/*
 * Models one end of an association for XML storage: its identity, name, type reference, traits,
 * stereotypes, mappings, metadata and nested child elements. It is also exposed through the SDK's
 * IAssociationEndPersistable by explicit members that wrap its lists in collection adapters or
 * convert enum values. The owning association is not serialized; AssociationPersistable.Load wires
 * it back, and GetOtherEnd depends on that link. ReplaceTargetIds walks every id-bearing part to
 * remap references after a copy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Mappings;

namespace Mimedor.BralaVo.Agent.Persistence.Model
{
    public class AssociationEndPersistable : IElementPersistable, Mimedor.Persistence.IAssociationEndPersistable
    {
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

        [XmlElement("value")]
        public string Value { get; set; }

        [XmlElement("display")]
        public string Display { get; set; }

        [XmlElement("sort-children")]
        public SortChildrenOptions? SortChildren { get; set; }

        /// <summary>
        /// XmlSerializer ShouldSerialize convention: sort-children is written only when a value is
        /// set. Traits and Mappings below are likewise dropped when empty, while stereotypes and
        /// metadata are always written.
        /// </summary>
        public bool ShouldSerializeSortChildren() => SortChildren != null;

        [XmlElement("order")]
        public int Order { get; set; }

        [XmlArray("traits")]
        [XmlArrayItem("trait")]
        public List<ImplementedTraitPersistable> Traits { get; set; } = [];

        public bool ShouldSerializeTraits() => Traits.Any();

        [XmlElement("typeReference")]
        public TypeReferencePersistable TypeReference { get; set; }

        [XmlArray("stereotypes")]
        [XmlArrayItem("stereotype")]
        public List<StereotypePersistable> Stereotypes { get; set; } = [];

        [XmlArray("mappings")]
        [XmlArrayItem("mapping")]
        public List<ElementToElementMappingPersistable> Mappings { get; set; } = [];
        public bool ShouldSerializeMappings() => Mappings.Any();

        [XmlElement("externalReference")]
        public string ExternalReference { get; set; }
        
        [XmlArray("metadata")]
        [XmlArrayItem("entry")]
        public List<GenericMetadataPersistable> Metadata { get; set; } = [];

        /// <summary>
        /// Backing list, so the getter can stamp parent links onto deserialized children.
        /// </summary>
        private List<ElementPersistable> _childElements = [];

        [XmlArray("childElements")]
        [XmlArrayItem("childElement")]
        public List<ElementPersistable> ChildElements
        {
            get
            {
                // Each read re-marks every child as a child of this end, so elements filled in by
                // the deserializer get IsChild and Parent without a separate pass.
                foreach (var element in _childElements)
                {
                    element.IsChild = true;
                    element.Parent = this;
                }

                return _childElements;
            }
            set => _childElements = value;
        }

        [XmlIgnore]
        public AssociationPersistable Association { get; set; }

        /// <summary>
        /// Compares by reference, so any end that is not the association's target gets the target
        /// back. Requires Association to be set.
        /// </summary>
        public AssociationEndPersistable GetOtherEnd()
        {
            if (ReferenceEquals(this, Association.TargetEnd))
                return Association.SourceEnd;

            return Association.TargetEnd;
        }

        /// <summary>
        /// ParentFolderId takes this end's Id, so the added element points at this end as its
        /// container.
        /// </summary>
        public void AddElement(ElementPersistable element)
        {
            ChildElements.Add(element);
            element.Parent = this;
            element.ParentFolderId = Id;
        }

        public override string ToString()
        {
            return $"AssociationEnd: {Name} [{TypeReference.ToString()}]";
        }

        Mimedor.Persistence.IAssociationEndPersistable Mimedor.Persistence.IAssociationEndPersistable.GetOtherEnd()
        {
            return GetOtherEnd();
        }

        /// <summary>
        /// Converts between the internal and SDK sort enums via ToSdk and ToInternal, keeping null
        /// as null.
        /// </summary>
        Mimedor.Persistence.SortChildrenOptions? Mimedor.Persistence.IAssociationEndPersistable.SortChildren { get => SortChildren?.ToSdk(); set => SortChildren = value?.ToInternal(); }

        /// <summary>
        /// A new adapter is created on each read, but it wraps the same Traits list, so changes
        /// made through it land on this end.
        /// </summary>
        Mimedor.Persistence.ITraitPersistableCollection Mimedor.Persistence.IAssociationEndPersistable.Traits => new TraitPersistableCollection(this, Traits);

        /// <summary>
        /// The setter keeps only a TypeReferencePersistable; any other implementation fails the
        /// as-cast and is stored as null.
        /// </summary>
        Mimedor.Persistence.ITypeReferencePersistable Mimedor.Persistence.IAssociationEndPersistable.TypeReference { get => TypeReference; set => TypeReference = value as TypeReferencePersistable; }

        Mimedor.Persistence.IStereotypePersistableCollection Mimedor.Persistence.IAssociationEndPersistable.Stereotypes => new StereotypePersistableCollection(this, Stereotypes);

        IEnumerable<Mimedor.Persistence.IElementToElementMappingPersistable> Mimedor.Persistence.IAssociationEndPersistable.Mappings => Mappings;

        Mimedor.Persistence.IGenericMetadataPersistableCollection Mimedor.Persistence.IAssociationEndPersistable.Metadata => new GenericMetadataPersistable.GenericMetadataPersistableCollection(this, Metadata);
        
        IEnumerable<Mimedor.Persistence.IElementPersistable> Mimedor.Persistence.IAssociationEndPersistable.ChildElements => ChildElements;
        Mimedor.Persistence.IAssociationPersistable Mimedor.Persistence.IAssociationEndPersistable.Association => Association;
        
        /// <summary>
        /// Remaps ids after a copy. A Value found as a key in copyMap becomes the Id of the mapped
        /// item; for example, Value "a1" with copyMap["a1"].Id "b7" becomes "b7". The type
        /// reference, mappings, children and stereotypes then remap themselves.
        /// </summary>
        public void ReplaceTargetIds(IDictionary<string, IIdentifiablePersistable> copyMap)
        {
            if (Value != null && copyMap.TryGetValue(Value, out var value))
            {
                Value = value.Id;
            }

            TypeReference.ReplaceTargetIds(copyMap);
            foreach (var mapping in Mappings)
            {
                mapping.ReplaceTargetIds(copyMap);
            }

            foreach (var element in ChildElements)
            {
                element.ReplaceTargetIds(copyMap);
            }

            foreach (var stereotype in Stereotypes)
            {
                stereotype.ReplaceTargetIds(copyMap);
            }

            // Metadata entries are remapped here directly, using the same key lookup as Value.
            foreach (var metadata in Metadata)
            {
                if (metadata.Value != null && copyMap.TryGetValue(metadata.Value, out var metadataValue))
                {
                    metadata.Value = metadataValue.Id;
                }
            }
        }

        public void OnAfterDeserialization()
        {
        }

        public string AbsolutePath { get; set; }

        public void Load()
        {
        }
    }
}
