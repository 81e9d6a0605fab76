using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// An element's mapping to another model.
/// </summary>
public interface IBasicMappingModelPersistable
{
    IEnumerable<IMappedPathTargetPersistable> Path { get; }
}
