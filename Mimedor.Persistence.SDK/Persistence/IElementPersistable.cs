/*
 * Describes an element of a package model: its type reference, stereotypes, traits, metadata,
 * generic types, mapping and child elements. Parent and Package link it upward.
 */
using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// An element of a package model.
/// </summary>
public interface IElementPersistable
{
    ITraitPersistableCollection Traits { get; }
    /// <summary>
    /// SortChildren and SortedBy are separate nullable settings, and either one may be left unset.
    /// </summary>
    SortChildrenOptions? SortChildren { get; set; }
    SortChildrenOptions? SortedBy { get; set; }
    IElementPersistable Parent { get; }
    IStereotypePersistableCollection Stereotypes { get; }
    IGenericMetadataPersistableCollection Metadata { get; }
    IGenericTypePersistableCollection GenericTypes { get; }
    ITypeReferencePersistable TypeReference { get; set; }
    IBasicMappingModelPersistable Mapping { get; }
    IElementPersistableCollection ChildElements { get; }
    IEnumerable<IElementToElementMappingPersistable> Mappings { get; }
    IPackageModelPersistable Package { get; }
}
