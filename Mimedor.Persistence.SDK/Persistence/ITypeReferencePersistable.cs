using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A reference to a type, with generic type parameters.
/// </summary>
public interface ITypeReferencePersistable
{
    IStereotypePersistableCollection Stereotypes { get; }
    IEnumerable<ITypeReferencePersistable> GenericTypeParameters { get; }
}
