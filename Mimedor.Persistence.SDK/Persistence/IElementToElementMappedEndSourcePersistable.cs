using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A source path of a mapped end.
/// </summary>
public interface IElementToElementMappedEndSourcePersistable
{
    IEnumerable<IMappedPathTargetPersistable> Path { get; }
}
