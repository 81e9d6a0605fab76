/*
 * Builds the in-memory element graph, with its mappings and visuals, from persisted models through
 * a shared PackageLoader. The Element constructor copies model fields and wraps type references,
 * mappings, stereotypes and the diagram. It then builds each child element recursively. Each child
 * attaches itself through the ParentElement setter, which inserts it into the parent's child list
 * and re-sorts that list. Mapping types build chains of path targets in which each target holds
 * the previous one, so it can resolve its element lazily through a closed generic type. Most
 * loader lookups run on property reads, not at construction, so they see whatever the loader has
 * registered by then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.Exceptions;
using Mimedor.BralaVo.Agent.Persistence.Dsl;
using Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Mappings;
using Mimedor.BralaVo.Agent.Persistence.Model.Visual;

namespace Mimedor.Metadata.Models
{
    public class Element : IMutableElement
    {
        /// <summary>
        /// Kept after construction because SortChildren reads the sort option from it and Mappings
        /// is built from it.
        /// </summary>
        private readonly ElementPersistable _model;
        private readonly PackageLoader _loader;

        private IElement _parentElement;
        /// <summary>
        /// Null means no order is known yet. It is filled from the model, set to 0 for package-root
        /// elements, or set by the ParentElement setter to the index where the element landed.
        /// </summary>
        private int? _order;
        /// <summary>
        /// The setter of AssociatedElements casts the assigned value to IList, so any replacement
        /// must implement IList&lt;IAssociationEnd&gt;.
        /// </summary>
        private IList<IAssociationEnd> _associationEnds = new List<IAssociationEnd>();
        private bool _childrenRequireSorting = true;
        /// <summary>
        /// Must stay a List&lt;IElement&gt;, because each child's ParentElement setter casts
        /// ChildElements to List to insert into it. SortChildren may swap in a new list.
        /// </summary>
        private List<IElement> _childElements = new();

        public Element(ElementPersistable model, PackageLoader loader)
        {
            // Any failure is wrapped in an ElementException that carries this element. Its message
            // uses ToString, which shows only the fields assigned before the failure.
            try
            {
                _model = model;
                _loader = loader;
                Application = loader.Application;
                Package = loader.Package;
                Id = model.Id;
                Name = model.Name;
                DisplayText = model.Display;
                SpecializationTypeId = model.SpecializationTypeId;
                SpecializationType = model.SpecializationType;
                Traits = model.Traits.Select(x => new MetadataModelTrait(x.Id, x.Name)).ToList();
                IsChild = model.IsChild;
                _order = model.Order;
                ExternalReference = model.ExternalReference;
                IsAbstract = model.IsAbstract;
                IsStatic = model.IsStatic;
                Value = model.Value;
                GenericTypes = model.GenericTypes?.Select(x => new GenericType(x)).ToList() ?? new List<GenericType>();
                // The type reference receives this element as its owner, so it can refer back to
                // it.
                TypeReference = model.TypeReference != null ? new TypeReference(model.TypeReference, this, loader) : null;
                ParentId = model.ParentFolderId;
                // An element placed directly in the package root with no stored order gets 0. For
                // example, a model with a null Order and ParentFolderId equal to the package Id
                // ends with _order 0.
                if (!_order.HasValue && model.ParentFolderId == loader.Package.Id)
                {
                    _order = 0;
                }

                IsMapped = model.IsMapped;
                MappedElement = model.Mapping != null ? new ElementMapping(model.Mapping, this, loader) : null;
                // The context string names this element, its Id and its package for use by Adapt.
                Stereotypes = model.Stereotypes.Adapt(this, loader, $"{model.Name} [{model.Id}] ({nameof(Element)}) in {loader.PackageModel.Name}");
                Metadata = model.Metadata.ToDictionary(x => x.Key, x => x.Value);
                Diagram = new Diagram(model.Diagram, _loader);
                Comment = model.Comment;
                Mappings = _model.Mappings?.Select(x => new ElementToElementMapping(x, this, _loader)).ToList() ?? new List<ElementToElementMapping>();
                // Each child's constructor runs fully, including its own RegisterElement, before
                // this loop continues. As a result, children are registered with the loader before
                // their parent, which registers on the last step.
                foreach (var childModel in model.ChildElements)
                {
                    var childElement = new Element(childModel, loader);
                    // Assigning the parent adds the child to this element's _childElements and
                    // re-sorts them, so the list is ordered after every child is added.
                    childElement.ParentElement = this;
                }

                _loader.RegisterElement(this);
            }
            catch (Exception ex)
            {
                throw new ElementException(this, $"Failed to create element [{this}]", ex);
            }
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string DisplayText { get; }
        public string SpecializationTypeId { get; }
        public string SpecializationType { get; set; }
        public IEnumerable<IMetadataModelTrait> Traits { get; }
        public bool IsChild { get; }

        /// <summary>
        /// Throws only while _order is null. Attaching a parent always fills it, so this can happen
        /// only to an element with no parent, no stored order and a parent folder other than the
        /// package root.
        /// </summary>
        public int Order
        {
            get
            {
                if (!_order.HasValue)
                {
                    throw new Exception($"Order is not available for element {this}");
                }

                return _order.Value;
            }
        }

        public string ExternalReference { get; set; }
        public string Value { get; }
        public bool IsAbstract { get; set; }
        public bool IsStatic { get; }
        public IEnumerable<IGenericType> GenericTypes { get; set; }
        public ITypeReference TypeReference { get; set; }
        public bool IsMapped { get; }

        public string ParentId { get; set; }
        
        public IPackage Package { get; }

        public IElement ParentElement
        {
            get => _parentElement;
            // The value must not be null, because its ChildElements is read straight away.
            set
            {
                _parentElement = value;
                // A stored order below the current child count inserts at that index; otherwise
                // the child is appended. With 3 children already present, order 1 inserts at index
                // 1, while order 5 appends at index 3.
                if (_order.HasValue && _parentElement.ChildElements.Count() > _order.Value)
                {
                    ((List<IElement>)_parentElement.ChildElements).Insert(_order.Value, this);
                }
                else
                {
                    ((List<IElement>)_parentElement.ChildElements).Add(this);
                }

                // When no order was stored, the element was appended, so it takes its index as the
                // order. A fourth child therefore gets order 3, which keeps later sorts stable for
                // it.
                _order ??= ((List<IElement>)_parentElement.ChildElements).IndexOf(this);
                (_parentElement as Element)?.SortChildren();
                (_parentElement as AssociationEnd)?.SortChildren();
            }
        }

        public IEnumerable<IElement> ChildElements
        {
            get 
            {
                return _childElements;
            }
        }

        public IElementMapping MappedElement { get; }

        public IEnumerable<IElementToElementMappedEnd> MappedToElements => _loader.GetAdvancedMappedEndsForElement(Id);
        public IElementApplication Application { get; }
        public IEnumerable<IStereotype> Stereotypes { get; set; }
        public IDictionary<string, string> Metadata { get; }

        public IEnumerable<IAssociationEnd> AssociatedElements
        {
            get
            {
                // Every end must be an AssociationEnd, or the cast throws. Each read returns a new
                // list sorted by the ends' Order.
                return _associationEnds.OrderBy(x => ((AssociationEnd)x).Order).ToList();
            }
            set => _associationEnds = (IList<IAssociationEnd>)value;
        }

        /// <summary>
        /// Distinct collapses repeats when more than one end of the same association sits in this
        /// element's list. The filter keeps only associations whose source end's type points at
        /// this element.
        /// </summary>
        public IEnumerable<IAssociation> OwnedAssociations => AssociatedElements
            .Select(x => x.Association)
            .Distinct()
            .Where(x => Equals(x.SourceEnd.TypeReference.Element, this));

        public IDiagram Diagram { get; }

        public IEnumerable<IElementToElementMapping> Mappings { get; }

        public void AddAssociationEnd(IAssociationEnd associationEnd)
        {
            _associationEnds.Add(associationEnd);
        }

        public string Comment { get; set; }

        /// <summary>
        /// Walks up the parents and inserts each one at the front, so the root comes first and the
        /// direct parent last. For a chain A &gt; B &gt; C, calling this on C gives [A, B]; a
        /// top-level element gives an empty list.
        /// </summary>
        public IList<IElement> GetParentPath()
        {
            var result = new List<IElement>();
            var current = ParentElement;
            while (current != null)
            {
                result.Insert(0, current);
                current = current.ParentElement;
            }

            return result;
        }

        /// <summary>
        /// Identity rests on Id alone, and other must not be null.
        /// </summary>
        public bool Equals(IElement other)
        {
            return string.Equals(Id, other.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an Element never equals another IElement
            // implementation that shares its Id.
            if (obj.GetType() != GetType()) return false;
            return Equals((IElement)obj);
        }

        public override int GetHashCode()
        {
            // A null Id hashes to 0, which stays consistent with Equals, since two null Ids
            // compare equal.
            return Id?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return $"[{SpecializationType}: {Name} - {Id}]";
        }

        public void SortChildren()
        {
            // A null option sorts the same way as Manually: by the stored Order of each child, so
            // Manually keeps the saved order.
            switch (_model.SortChildren)
            {
                case SortChildrenOptions.Manually:
                case null:
                    // Each child's Order getter throws if it has no order; children attached
                    // through ParentElement always have one. List.Sort is not stable, so children
                    // with equal Order may swap places.
                    _childElements.Sort((x, y) => x.Order - y.Order);
                    break;
                case SortChildrenOptions.SortByTypeThenManually:
                    // Sorts by Order exactly as the manual cases above do.
                    _childElements.Sort((x, y) => x.Order - y.Order);
                    break;
                case SortChildrenOptions.SortByTypeAndName:
                    // OrderBy is stable and returns a new list, replacing the field. Names within
                    // one specialization type keep their relative order only when they are equal.
                    _childElements = _childElements.OrderBy(x => x.SpecializationType).ThenBy(x => x.Name).ToList();
                    break;
                case SortChildrenOptions.SortByName:
                    _childElements = _childElements.OrderBy(x => x.Name).ToList();
                    break;
                default:
                    // Any enum value not handled above throws.
                    throw new ArgumentOutOfRangeException();
            }

            _childrenRequireSorting = false;
        }
    }

    public class MetadataModelTrait : IMetadataModelTrait
    {
        public MetadataModelTrait(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
    }

    /// <summary>
    /// Resolves a basic mapping into an ordered chain of path targets. Its reference-like members
    /// report a non-nullable, non-collection reference with no generic parameters.
    /// </summary>
    public class ElementMapping : IElementMapping
    {
        private readonly BasicMappingModelPersistable _model;

        public IList<IElementMappingPathTarget> Path { get; } = new List<IElementMappingPathTarget>();

        public ElementMapping(BasicMappingModelPersistable model, IElement owner, PackageLoader loader)
        {
            _model = model;
            ElementMappingPathTarget previousElementMappingPath = null;
            // Each target receives the one built before it, so it can resolve its element through
            // the previous target's closed generic type.
            foreach (var path in model.Path)
            {
                var elementMappingPath = new ElementMappingPathTarget(path, owner, loader, previousElementMappingPath);
                Path.Add(elementMappingPath);
                previousElementMappingPath = elementMappingPath;
            }
        }

        public string ApplicationId => _model.ApplicationId;

        public string MetadataId => _model.MetadataId;

        public string MappingSettingsId => _model.MappingSettingsId;

        public string ElementId => Element?.Id;

        public string GenericTypeId => null;

        public bool IsNullable => false;

        public bool IsCollection => false;

        /// <summary>
        /// Resolves every target and takes the last non-null one. For a path [A, B, C] where C does
        /// not resolve, the result is B, and null when none resolve.
        /// </summary>
        public ICanBeReferencedType Element => Path.Select(x => x.Element).LastOrDefault(x => x != null);

        public IEnumerable<ITypeReference> GenericTypeParameters => new ITypeReference[0];

        public string Comment => null;

        /// <summary>
        /// Throws when no path target resolves, because Element is then null.
        /// </summary>
        public IEnumerable<IStereotype> Stereotypes => Element.Stereotypes;

        /// <inheritdoc />
        public bool Equals(ITypeReference other)
        {
            // A null other returns false, since the comparison of false with a null nullable bool
            // is false.
            return ElementId == other?.ElementId && IsNullable == other?.IsNullable && IsCollection == other?.IsCollection;
        }
    }

    /// <summary>
    /// One step of a mapping path. It resolves its element lazily, by Id, either from a closed
    /// generic reached through the previous step or from the loader.
    /// </summary>
    public class ElementMappingPathTarget : IElementMappingPathTarget , IEquatable<IElementMappingPathTarget>
    {
        private readonly MappedPathTargetPersistable _model;
        private readonly ICanBeReferencedType _owner;
        private readonly PackageLoader _loader;
        private readonly ElementMappingPathTarget _previous;
        private ICanBeReferencedType _element;

        public ElementMappingPathTarget(MappedPathTargetPersistable model, ICanBeReferencedType owner, PackageLoader loader, ElementMappingPathTarget previous)
        {
            _model = model;
            _owner = owner;
            _loader = loader;
            _previous = previous;
            // Static mappable types are built immediately from the model; every other target type
            // is resolved on first read of Element.
            if (_model.Type == PathTargetType.StaticMappableType)
            {
                _element = new StaticMappableType(_model, loader);
            }
        }

        public string Id => _model.Id;
        public string Name => _model.Name;
        public string Type => _model.Type;

        public string Specialization => _model.Specialization;
        public string SpecializationId => _model.SpecializationId;

        public ICanBeReferencedType Element
        {
            get
            {
                // A target without an Id never resolves.
                if (Id == null) return null;
                if (_element != null)
                {
                    return _element;
                }

                try
                {
                    // For example, when the previous step's element has a type reference to a
                    // ClosedGenericElement, a child of that element with this Id is used ahead of
                    // the loader's general lookup.
                    var closedGenericElement = (_previous?.Element as IElement)?.TypeReference?.Element as ClosedGenericElement;
                    // SingleOrDefault throws if two children share the Id; the catch below wraps
                    // that error with the owner.
                    var matchingChild = closedGenericElement?.ChildElements.SingleOrDefault(x => x.Id == Id);
                    // A null result is not cached, so the lookup is retried on each read until
                    // something resolves.
                    _element ??= matchingChild ?? _loader.TryLookupType(Id);
                }
                catch (Exception ex)
                {
                    throw new ElementException(_owner, $"Mapping path element [{Name}] could not be resolved.", ex);
                }

                return _element;
            }
            set => _element = value;
        }

        /// <summary>
        /// Throws when the element cannot be resolved.
        /// </summary>
        public ITypeReference TypeReference => Element.TypeReference;

        public override string ToString()
        {
            return Id + " - " + Name;
        }

        #region Equality Members

        protected bool Equals(ElementMappingPathTarget other)
        {
            // Equality and hashing compare Id, so this target's Id must not be null.
            return Id.Equals(other?.Id);
        }

        /// <inheritdoc />
        public bool Equals(IElementMappingPathTarget other)
        {
            return Id.Equals(other?.Id);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ElementMappingPathTarget)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        #endregion
    }

    /// <summary>
    /// Wraps one element-to-element mapping. Its source and target elements are looked up through
    /// the loader on every read, not at construction.
    /// </summary>
    public class ElementToElementMapping : IElementToElementMapping
    {
        private readonly ElementToElementMappingPersistable _model;
        private readonly PackageLoader _loader;

        public ElementToElementMapping(ElementToElementMappingPersistable model, IElement owner, PackageLoader loader)
        {
            _model = model;
            _loader = loader;
            Type = model.Type;
            TypeId = model.TypeId;
            HostElement = owner;
            MappedEnds = model.MappedEnds
                .Select(x => new ElementToElementMappedEnd(x, owner, loader))
                .ToList<IElementToElementMappedEnd>();
        }

        public string Type { get; }
        public string TypeId { get; }
        public ICanBeReferencedType HostElement { get; }

        public ICanBeReferencedType SourceElement => _loader.LookupType(_model.Source.ElementId);
        public ICanBeReferencedType TargetElement => _loader.LookupType(_model.Target.ElementId);

        public IList<IElementToElementMappedEnd> MappedEnds { get; }
    }

    public class ElementToElementMappedEnd : IElementToElementMappedEnd
    {
        private readonly IElement _owner;
        private readonly Dictionary<string, IElementToElementMappedEndSource> _sources;

        public IList<IElementMappingPathTarget> TargetPath { get; } = new List<IElementMappingPathTarget>();

        public ElementToElementMappedEnd(ElementToElementMappedEndPersistable model, IElement owner, PackageLoader loader)
        {
            _owner = owner;
            MappingExpression = model.MappingExpression;
            ElementMappingPathTarget previousElementMappingPath = null;
            // Each target path step receives the previous one, just as in ElementMapping.
            foreach (var path in model.TargetPath)
            {
                var elementMappingPath = new ElementMappingPathTarget(path, owner, loader, previousElementMappingPath);
                TargetPath.Add(elementMappingPath);
                previousElementMappingPath = elementMappingPath;
            }

            // Sources are keyed by ExpressionIdentifier, so duplicate or null identifiers make
            // ToDictionary throw.
            _sources = model
                .Sources
                .Select(x => new ElementToElementMappedEndSource(x, owner, loader))
                .Cast<IElementToElementMappedEndSource>()
                .ToDictionary(x => x.ExpressionIdentifier, x => x);

            var intersectingSourcePath = _sources.Values.FirstOrDefault()?.Path;
            // Takes the first source's path up to and including the last step that every source
            // path contains, with steps matched by Id. For paths [A, B, C] and [A, B, D] this
            // gives [A, B]. With no sources it is null, and with one source it is that source's
            // whole path.
            SourcePath = intersectingSourcePath != null ? intersectingSourcePath.Take(intersectingSourcePath.IndexOf(intersectingSourcePath.Last(x => _sources.Values.All(s => s.Path.Contains(x)))) + 1).ToList() : null;

            foreach (var source in _sources)
            {
                // Registers this end under the Id of each source path's final step; an empty
                // source path makes Last throw.
                loader.RegisterMappedElement(source.Value.Path.Last().Id, this);
            }
        }

        /// <summary>
        /// Both mapping type values come from the first source and are null when there are none.
        /// </summary>
        public string MappingType => Sources.FirstOrDefault()?.MappingType;
        public string MappingTypeId => Sources.FirstOrDefault()?.MappingTypeId;
        public string MappingExpression { get; }

        /// <summary>
        /// SingleOrDefault throws if the owner has more than one mapping with this TypeId.
        /// </summary>
        public IElementToElementMapping OwnerMapping =>
            _owner.Mappings.SingleOrDefault(x => x.TypeId == MappingTypeId);

        public ICanBeReferencedType TargetElement => TargetPath.Last().Element;
        public IList<IElementMappingPathTarget> SourcePath { get; }
        public ICanBeReferencedType SourceElement => SourcePath?.LastOrDefault()?.Element;
        public IEnumerable<IElementToElementMappedEndSource> Sources => _sources.Values.ToList();

        public IElementToElementMappedEndSource GetSource(string identifier)
        {
            if (!_sources.TryGetValue(identifier, out var result))
            {
                // A missing identifier is reported against the owner element, not as a
                // KeyNotFoundException.
                throw new ElementException(_owner, $"Mapping source could not be found for identifier: {identifier}");
            }
            return result;
        }
    }

    public class ElementToElementMappedEndSource : IElementToElementMappedEndSource
    {
        public IList<IElementMappingPathTarget> Path { get; } = new List<IElementMappingPathTarget>();

        /// <summary>
        /// The path end values are read from the last step at construction, so a source with an
        /// empty path throws here.
        /// </summary>
        public ElementToElementMappedEndSource(ElementToElementMappedEndSourcePersistable model, ICanBeReferencedType owner, PackageLoader loader)
        {
            MappingType = model.MappingType;
            MappingTypeId = model.MappingTypeId;
            ExpressionIdentifier = model.ExpressionIdentifier;
            ElementMappingPathTarget previousElementMappingPath = null;
            foreach (var path in model.Path)
            {
                var elementMappingPath = new ElementMappingPathTarget(path, owner, loader, previousElementMappingPath);
                Path.Add(elementMappingPath);
                previousElementMappingPath = elementMappingPath;
            }
            PathEndType = Path.Last().Type;
            PathEndSpecialization = Path.Last().Specialization;
            PathEndSpecializationId = Path.Last().SpecializationId;
        }

        public string MappingType { get; }
        public string MappingTypeId { get; }
        public string ExpressionIdentifier { get; }
        public string PathEndType { get; set; }
        public string PathEndSpecialization { get; }
        public string PathEndSpecializationId { get; }

        public ICanBeReferencedType Element => Path.Last().Element;
    }

    /// <summary>
    /// The element is looked up on first read and cached afterwards; Position and Size build new
    /// value objects on each read.
    /// </summary>
    public class ElementVisual : IElementVisual
    {
        private readonly ElementVisualPersistable _model;
        private readonly PackageLoader _loader;
        private IElement _element;

        public ElementVisual(ElementVisualPersistable model, PackageLoader loader)
        {
            _model = model;
            _loader = loader;
        }

        public string ElementId => _model.Id;
        public IElement Element => _element ??= _loader.LookupElement(_model.Id);
        public int ZIndex => _model.ZIndex;
        public IPoint Position => new Point(_model.Position.X, _model.Position.Y);
        public ISize Size => new Size(_model.Size.Width, _model.Size.Height);
    }

    public class GenericType : IGenericType
    {
        public GenericType(Mimedor.BralaVo.Agent.Persistence.Model.GenericType model)
        {
            Id = model.Id;
            Name = model.Name;
        }

        public string Id { get; }
        public string Name { get; }

        public override string ToString()
        {
            return $"[{Name} - {Id}]";
        }
    }

    /// <summary>
    /// Presents a generic type parameter as a referenceable type with the fixed specialization
    /// "Generic Type". It has no traits, stereotypes, comment, type reference or package.
    /// </summary>
    public class GenericTypeReferenceElement : ICanBeReferencedType
    {
        private readonly IGenericType _model;

        public IEnumerable<IMetadataModelTrait> Traits { get; } = Array.Empty<IMetadataModelTrait>();
        public GenericTypeReferenceElement(IGenericType model)
        {
            _model = model;
        }

        public string Id => _model.Id;

        public IEnumerable<IStereotype> Stereotypes => new List<IStereotype>();

        public string Name => _model.Name;

        public string DisplayText => _model.Name;

        public string SpecializationTypeId => "Generic Type";

        public string SpecializationType => "Generic Type";

        public string Comment => null;
        public ITypeReference TypeReference => null;
        public IPackage Package => null;

        public override string ToString()
        {
            return $"[{Name} - {Id}] ({SpecializationType})";
        }
    }

    public class IconModel : IIconModel
    {
        public IconModel(IconType type, string source)
        {
            Type = type;
            Source = source;
        }

        public IconType Type { get; }
        public string Source { get; }
    }
}
