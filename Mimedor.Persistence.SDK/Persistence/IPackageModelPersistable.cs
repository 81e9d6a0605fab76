/*
 * Describes a package model. It offers element lookups by type, by id or by predicate, and live
 * collections of classes, associations, stereotypes and metadata, along with its naming convention
 * and sort option.
 */
using System;
using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A package model: its elements, associations and stereotypes.
/// </summary>
public interface IPackageModelPersistable
{
    IEnumerable<IElementPersistable> GetElementsOfType(string typeId);
    IElementPersistable GetElementById(string typeId);
    /// <summary>
    /// The caller supplies the match test, and the matches come back as a read-only collection.
    /// </summary>
    IReadOnlyCollection<IElementPersistable> FindChildElements(Func<IElementPersistable, bool> matchFunc);
    IIconModelPersistable Icon { get; }
    SortChildrenOptions? SortChildren { get; set; }
    /// <summary>
    /// Unlike the application's icon type, this setting is not nullable.
    /// </summary>
    MetadataNamingConvention NamingConvention { get; set; }
    IEnumerable<IPackageReferenceModelPersistable> References { get; }
    IStereotypePersistableCollection Stereotypes { get; }
    IGenericMetadataPersistableCollection Metadata { get; }
    IElementPersistableCollection Classes { get; }
    IAssociationPersistableCollection Associations { get; }
}
