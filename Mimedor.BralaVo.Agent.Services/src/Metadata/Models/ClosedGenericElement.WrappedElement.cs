/*
 * Wraps another element: display text, traits, mappings, mapped ends and the parent path are read
 * from the wrapped element on each access, while the type arguments, child elements and type
 * reference are fixed values held by this object.
 */
using System.Collections.Generic;

namespace Mimedor.Metadata.Models;

public partial class ClosedGenericElement
{
    private readonly IElement _element;

    /// <summary>
    /// The concrete type arguments that close the open generic element.
    /// </summary>
    public IEnumerable<ITypeReference> GenericTypeArguments { get; }
    public IEnumerable<IElement> ChildElements { get; }
    public ITypeReference TypeReference { get; }
    public string DisplayText => _element.DisplayText;
    public IEnumerable<IMetadataModelTrait> Traits => _element.Traits;
    public IEnumerable<IElementToElementMappedEnd> MappedToElements => _element.MappedToElements;
    public IEnumerable<IElementToElementMapping> Mappings => _element.Mappings;
    public IList<IElement> GetParentPath() => _element.GetParentPath();
}
