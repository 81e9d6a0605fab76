using System.Collections.Generic;

namespace Mimedor.Metadata.Models;

/// <summary>
/// Anything a type reference can point at: an element, an association end, a package or a
/// generic type parameter.
/// </summary>
public interface ICanBeReferencedType : IMetadataModel
{
    string Name { get; }
    string DisplayText { get; }
    string SpecializationType { get; }
    string SpecializationTypeId { get; }
    string Comment { get; }
    ITypeReference TypeReference { get; }
    IPackage Package { get; }
    IEnumerable<IStereotype> Stereotypes { get; }
    IEnumerable<IMetadataModelTrait> Traits { get; }
}
