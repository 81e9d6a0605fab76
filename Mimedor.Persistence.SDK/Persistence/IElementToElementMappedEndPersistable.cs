using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// One mapped end of an element-to-element mapping.
/// </summary>
public interface IElementToElementMappedEndPersistable
{
    IEnumerable<IMappedPathTargetPersistable> TargetPath { get; }
    IEnumerable<IElementToElementMappedEndSourcePersistable> Sources { get; }
}
