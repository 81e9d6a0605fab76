using System;
using System.Collections.Generic;

namespace Mimedor.Metadata.Models;

/// <summary>
/// A reference to a type by element id, with its nullability, collection flag and generic
/// arguments.
/// </summary>
public interface ITypeReference : IEquatable<ITypeReference>
{
    string ElementId { get; }
    string GenericTypeId { get; }
    bool IsNullable { get; }
    bool IsCollection { get; }
    ICanBeReferencedType Element { get; }
    IEnumerable<ITypeReference> GenericTypeParameters { get; }
    string Comment { get; }
    IEnumerable<IStereotype> Stereotypes { get; }
}
