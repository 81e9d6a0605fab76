/*
 * Wraps an open generic element together with generic type arguments, reading almost every
 * property straight from the wrapped element. The constructor recursively wraps each child with
 * the same arguments and builds a closed type reference from the wrapped element's reference.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mimedor.Metadata.Models;

public partial class ClosedGenericElement : IClosedGenericElement
{
    public ClosedGenericElement(IElement element, IEnumerable<ITypeReference> genericTypeArguments)
    {
        _element = element;
        GenericTypeArguments = genericTypeArguments;
        // ToList builds the child wrappers once here, not again on each enumeration of
        // ChildElements.
        ChildElements = _element.ChildElements.Select(x => new ClosedGenericElement(x, genericTypeArguments)).ToList();
        // A null type reference leaves TypeReference null; a non-null one must be a TypeReference,
        // or the cast throws.
        TypeReference = ((TypeReference)_element.TypeReference)?.CreateForClosedGenericType(this);
    }

    /// <summary>
    /// These members are computed on each read, so they reflect later changes to the wrapped
    /// element.
    /// </summary>
    public IElement OpenGenericElement => _element;
    public string Id => _element.Id;
    public IEnumerable<IStereotype> Stereotypes => _element.Stereotypes;
    public string SpecializationType => _element.SpecializationType;
    public string SpecializationTypeId => _element.SpecializationTypeId;
    public string Name => _element.Name;
    public string Comment => _element.Comment;
    public IDictionary<string, string> Metadata => _element.Metadata;
    public bool IsChild => _element.IsChild;
    public int Order => _element.Order;
    public string ExternalReference => _element.ExternalReference;
    public string Value => _element.Value;
    public bool IsAbstract => _element.IsAbstract;
    public IEnumerable<IGenericType> GenericTypes => _element.GenericTypes;
    public IPackage Package => _element.Package;
    public string ParentId => _element.ParentId;
    public IElement ParentElement => _element.ParentElement;
    public bool IsMapped => _element.IsMapped;
    public IElementMapping MappedElement => _element.MappedElement;
    public IElementApplication Application => _element.Application;
    public IEnumerable<IAssociationEnd> AssociatedElements => _element.AssociatedElements;
    public IEnumerable<IAssociation> OwnedAssociations => _element.OwnedAssociations;
    public IDiagram Diagram => _element.Diagram;
}
