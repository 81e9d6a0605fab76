using System.Collections.Generic;

namespace Mimedor.Metadata.Models;

/// <summary>
/// An element of a designer's model, placed in a package and possibly under a parent element.
/// </summary>
public interface IElement : ICanBeReferencedType
{
    bool IsChild { get; }
    int Order { get; }
    string ExternalReference { get; }
    string Value { get; }
    bool IsAbstract { get; }
    IEnumerable<IGenericType> GenericTypes { get; }
    string ParentId { get; }
    IElement ParentElement { get; }
    IEnumerable<IElement> ChildElements { get; }
    bool IsMapped { get; }
    IElementMapping MappedElement { get; }
    IEnumerable<IElementToElementMappedEnd> MappedToElements { get; }
    IElementApplication Application { get; }
    IDictionary<string, string> Metadata { get; }
    IEnumerable<IAssociationEnd> AssociatedElements { get; }
    IEnumerable<IAssociation> OwnedAssociations { get; }
    IDiagram Diagram { get; }
    IEnumerable<IElementToElementMapping> Mappings { get; }

    /// <summary>
    /// The ancestors from the outermost down to the direct parent.
    /// </summary>
    IList<IElement> GetParentPath();
}
