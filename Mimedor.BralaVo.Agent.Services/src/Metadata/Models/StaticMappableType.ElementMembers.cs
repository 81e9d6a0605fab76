/*
 * Fills the element contract with fixed answers: null for references and text, false, zero, and
 * empty arrays or lists. Only the id, name, specialization, type reference, traits and child
 * elements are held values, all get-only, and DisplayText echoes Name.
 */
using System;
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Dsl.Modeler;

namespace Mimedor.Metadata.Models;

/// <summary>
/// What a static mapped path target carries: its id, name, specialization and type reference.
/// Everything else is empty.
/// </summary>
public partial class StaticMappableType
{
    private readonly PackageLoader _loader;

    public string Id { get; }
    public string Name { get; }
    public string DisplayText => Name;
    public string SpecializationType { get; }
    public string SpecializationTypeId { get; }
    public string Comment => null;
    public ITypeReference TypeReference { get; }
    public IPackage Package => null;
    public IEnumerable<IMetadataModelTrait> Traits { get; }
    public bool IsChild => false;
    public int Order => 0;
    public string ExternalReference => null;
    public string Value => null;
    public bool IsAbstract => false;
    public IEnumerable<IGenericType> GenericTypes => Array.Empty<IGenericType>();
    public string ParentId => null;
    public IElement ParentElement => null;
    public IEnumerable<IElement> ChildElements { get; }
    public bool IsMapped => false;
    public IElementMapping MappedElement => null;
    public IElementApplication Application => null;
    /// <summary>
    /// A new mutable dictionary for each instance, so entries added to it stay on this object only.
    /// </summary>
    public IDictionary<string, string> Metadata { get; } = new Dictionary<string, string>();
    public IEnumerable<IAssociationEnd> AssociatedElements => Array.Empty<IAssociationEnd>();
    public IEnumerable<IAssociation> OwnedAssociations => Array.Empty<IAssociation>();
    public IDiagram Diagram => null;
    public IEnumerable<IElementToElementMapping> Mappings => Array.Empty<IElementToElementMapping>();
    /// <summary>
    /// Returns a new empty list on each call, so a caller may change it without affecting later
    /// calls.
    /// </summary>
    public IList<IElement> GetParentPath() => new List<IElement>();
}
