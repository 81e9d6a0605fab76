namespace Mimedor.Metadata.Models;

/// <summary>
/// One node of a mapping path.
/// </summary>
public interface IElementMappingPathTarget
{
    string Id { get; }
    string Type { get; }
    string Specialization { get; }
    string SpecializationId { get; }
    ICanBeReferencedType Element { get; }
}
