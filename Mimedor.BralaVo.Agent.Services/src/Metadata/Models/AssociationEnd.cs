/*
 * Adapts a persisted association end into the element model by copying its flags, naming, traits,
 * stereotypes, metadata, mappings and type information, and by creating its child elements. It
 * serves both as an association end and as a parent element. Child elements are sorted lazily on
 * the first read of ChildElements, and association ends added through AddAssociationEnd are
 * returned ordered by Order. It can be assigned a parent only once, and doing so registers it with
 * that parent. Equality and hashing use Id only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.BralaVo.Agent.Persistence.Dsl;
using Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.Metadata.Models;

public class AssociationEnd : IAssociationEnd, IMutableElement
{
    private readonly AssociationEndPersistable _model;
    private readonly PackageLoader _loader;
    private readonly string _specializationType;
    private readonly string _specializationTypeId;
    private IElement _parentElement;
    /// <summary>
    /// True until SortChildren runs, and nothing in this class sets it back, so ChildElements sorts
    /// at most once unless SortChildren is called directly.
    /// </summary>
    private bool _childrenRequireSorting = true;
    private List<IElement> _childElements = new();
    private IList<IAssociationEnd> _associationEnds = new List<IAssociationEnd>();
    /// <summary>
    /// Always empty for an association end, because it is initialized once and has no setter.
    /// </summary>
    public IEnumerable<IGenericType> GenericTypes { get; } = Enumerable.Empty<IGenericType>();

    public AssociationEnd(AssociationEndPersistable model, PackageLoader loader)
    {
        _model = model;
        _loader = loader;
        Id = model.Id;
        IsNavigable = model.TypeReference.IsNavigable;
        IsNullable = model.TypeReference.IsNullable;
        IsCollection = model.TypeReference.IsCollection;
        Application = loader.Application;
        Order = model.Order;
        // The parent id comes from the type of the end returned by the model's GetOtherEnd, not
        // from this end's own type.
        ParentId = _model.GetOtherEnd().TypeReference.TypeId;
        // The type reference is given this end as its owner, so its lookups run relative to this
        // end.
        TypeReference = new TypeReference(model.TypeReference, this, loader);
        Name = model.Name;
        DisplayText = model.Display;
        _specializationType = model.SpecializationType;
        _specializationTypeId = model.SpecializationTypeId;
        Traits = (model.Traits).Select(x => new MetadataModelTrait(x.Id, x.Name)).ToList();
        Stereotypes = (model.Stereotypes).Adapt(this, loader, $"{model.Name ?? Name} (Association Source End) on {Name} [{Id}] (Element)");
        Metadata = model.Metadata.ToDictionary(x => x.Key, x => x.Value);
        // When the persisted type reference has no generic parameters, the result is an empty list
        // rather than null.
        GenericTypeParameters = model.TypeReference.GenericTypeParameters?.Select(x => new TypeReference(x, this, loader)).ToList<ITypeReference>() ?? new List<ITypeReference>();
        Comment = model.Comment;
        Package = loader.Package;
        // A null mapping list in the model becomes an empty list, so readers never see null.
        Mappings = (_model.Mappings)?.Select(x => new ElementToElementMapping(x, this, _loader)).ToList() ?? new List<ElementToElementMapping>();
        Value = model.Value;

        // Each child registers itself through its ParentElement setter.
        foreach (var elementModel in model.ChildElements)
        {
            new Element(elementModel, loader) { ParentElement = this };
        }
    }

    public string Id { get; }

    public IAssociation Association { get; set; }

    public bool IsNavigable { get; set; }

    public string Name { get; }

    public string DisplayText { get; }

    /// <summary>
    /// Throws on read instead of returning null when the persisted model had no value, so
    /// construction succeeds and the problem only surfaces when this property is used.
    /// </summary>
    public string SpecializationType => _specializationType ?? throw new Exception($"SpecializationType has not been set for {this}. Try re-saving the designer that contains this association.");

    public string SpecializationTypeId => _specializationTypeId ?? throw new Exception($"SpecializationTypeId has not been set for {this}. Try re-saving the designer that contains this association.");

    public IEnumerable<IMetadataModelTrait> Traits { get; }

    public bool IsNullable { get; set; }

    public bool IsCollection { get; set; }
    public bool IsChild { get; }

    public int Order { get; set; }

    public string ExternalReference { get; }
    public string Value { get; }
    public bool IsAbstract { get; }
    public bool IsStatic { get; }
    public IEnumerable<ITypeReference> GenericTypeParameters { get; }
    public IDiagram Diagram { get; }
    public IEnumerable<IElementToElementMapping> Mappings { get; }
    public string Comment { get; set; }
    public ITypeReference TypeReference { get; }
    public IPackage Package { get; }
    public string ParentId { get; }

    public IElement ParentElement
    {
        get => _parentElement;
        // Can be assigned only once: a second set throws even if it passes the same parent. The
        // value must implement IMutableElement, because the cast fails otherwise.
        set
        {
            if (_parentElement is not null)
            {
                throw new InvalidOperationException("Cannot set ParentElement for AssociationEnd after it has already been set.");
            }

            // The field is set before the end registers with its parent, so if that registration
            // throws, a later retry is rejected by the guard above.
            _parentElement = value;
            ((IMutableElement)_parentElement).AddAssociationEnd(this);
        }
    }

    public IEnumerable<IElement> ChildElements
    {
        get
        {
            // Sorting is deferred until the first read, using the model's SortChildren option.
            if (_childrenRequireSorting)
            {
                SortChildren();
            }
            return _childElements;
        }
    }

    public IEnumerable<IStereotype> Stereotypes { get; set; }

    /// <summary>
    /// Walks up the ParentElement links and inserts each one at the front, so the list runs from
    /// the root down to the direct parent. For example, if ParentElement is Q and Q's parent is P,
    /// the result is [P, Q]. The list never includes this end, and it is empty when there is no
    /// parent.
    /// </summary>
    public IList<IElement> GetParentPath()
    {
        var list = new List<IElement>();
        for (IElement element = ParentElement; element != null; element = element.ParentElement)
        {
            list.Insert(0, element);
        }
        return list;
    }

    public IDictionary<string, string> Metadata { get; }

    public bool IsMapped { get; }
    public IElementMapping MappedElement { get; }

    /// <summary>
    /// Asks the loader on every read, so nothing is cached here.
    /// </summary>
    public IEnumerable<IElementToElementMappedEnd> MappedToElements => _loader.GetAdvancedMappedEndsForElement(Id);

    public IElementApplication Application { get; }

    public IEnumerable<IAssociationEnd> AssociatedElements
    {
        // The getter builds a new list ordered by Order on each read, and its cast requires every
        // stored end to be an AssociationEnd. The setter keeps the caller's list itself and throws
        // if the sequence is not an IList.
        get => _associationEnds.OrderBy(x => ((AssociationEnd)x).Order).ToList();
        set => _associationEnds = (IList<IAssociationEnd>)value;
    }
    /// <summary>
    /// Distinct uses Association.Equals, so duplicates collapse by Id. Only associations whose
    /// source end is typed by an element equal to this end are kept.
    /// </summary>
    public IEnumerable<IAssociation> OwnedAssociations => AssociatedElements.Select(x => x.Association).Distinct().Where(x => Equals(x.SourceEnd.TypeReference.Element, this));
    public void AddAssociationEnd(IAssociationEnd associationEnd)
    {
        _associationEnds.Add(associationEnd);
    }

    /// <summary>
    /// Needs Association to be set. An end that is not the target gets the target end back, and
    /// that includes an end matching neither side.
    /// </summary>
    public IAssociationEnd OtherEnd()
    { 
        return !IsTargetEnd() ? Association.TargetEnd : Association.SourceEnd;
    }

    public bool IsSourceEnd()
    {
        // The comparison goes through Equals, so it matches by Id and exact runtime type, not by
        // reference.
        return Association.SourceEnd.Equals(this);
    }

    public bool IsTargetEnd()
    {
        return Association.TargetEnd.Equals(this);
    }

    public void SortChildren()
    {
        // A null option sorts the same as Manually and SortByTypeThenManually; an unknown value throws.
        switch (_model.SortChildren)
        {
            case null:
            case SortChildrenOptions.Manually:
            case SortChildrenOptions.SortByTypeThenManually:
                // Sorts by ascending Order; for example, orders 3, 1, 2 become 1, 2, 3. List.Sort
                // is not stable, so children with equal Order may change places.
                _childElements.Sort((x, y) => x.Order - y.Order);
                break;
            case SortChildrenOptions.SortByTypeAndName:
                // Orders by SpecializationType and then by Name, ignoring Order entirely; OrderBy
                // keeps ties in their current order.
                _childElements = _childElements.OrderBy(x => x.SpecializationType)
                    .ThenBy(x => x.Name)
                    .ToList();
                break;
            case SortChildrenOptions.SortByName:
                _childElements = _childElements.OrderBy(x => x.Name).ToList();
                break;
            default:
                // Reached only for an enum value outside the handled options.
                throw new ArgumentOutOfRangeException();
        }

        _childrenRequireSorting = false;
    }
    public bool Equals(IAssociationEnd other)
    {
        // Compares Id only, so other must not be null.
        return string.Equals(Id, other.Id);
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
        {
            return false;
        }
        if (ReferenceEquals(this, obj))
        {
            return true;
        }
        // The exact runtime type must match, so an instance of a derived type never equals an
        // AssociationEnd even when the Ids are the same.
        if (obj.GetType() != GetType())
        {
            return false;
        }
        return Equals((IAssociationEnd)obj);
    }

    public override int GetHashCode()
    {
        if (Id == null) return 0;
        return Id.GetHashCode();
    }

    public override string ToString()
    {
        // Reads ParentElement without null checks, so it requires a parent to be assigned. The
        // SpecializationType error messages above also format this object through this method.
        return $"[{Name ?? "<no name>"} - {ParentElement.Name} - {ParentElement.Id}] ({ParentElement.SpecializationType})";
    }
}
