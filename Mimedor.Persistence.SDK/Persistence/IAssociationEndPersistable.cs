/*
 * Exposes one end of an association with its own type reference, stereotypes, traits, mappings,
 * metadata and child elements. Association and GetOtherEnd reach the rest of the pair.
 */
using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// One end of an association.
/// </summary>
public interface IAssociationEndPersistable
{
    IAssociationPersistable Association { get; }
    IAssociationEndPersistable GetOtherEnd();
    /// <summary>
    /// Null means no sort option is set on this end.
    /// </summary>
    SortChildrenOptions? SortChildren { get; set; }
    ITraitPersistableCollection Traits { get; }
    ITypeReferencePersistable TypeReference { get; set; }
    IStereotypePersistableCollection Stereotypes { get; }
    IEnumerable<IElementToElementMappingPersistable> Mappings { get; }
    IGenericMetadataPersistableCollection Metadata { get; }
    IEnumerable<IElementPersistable> ChildElements { get; }
}
