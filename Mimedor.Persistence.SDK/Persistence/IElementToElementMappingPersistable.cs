using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A mapping from one element to another.
/// </summary>
public interface IElementToElementMappingPersistable
{
    IElementSolutionIdentifierPersistable Source { get; }
    IElementSolutionIdentifierPersistable Target { get; }
    IEnumerable<IElementToElementMappedEndPersistable> MappedEnds { get; }
}
