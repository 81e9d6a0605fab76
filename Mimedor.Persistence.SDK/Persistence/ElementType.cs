namespace Mimedor.Persistence;

/// <summary>
/// The kind of a metadata item.
/// </summary>
public enum ElementType
{
    NotApplicable = -1,
    Element,
    Association,
    StereotypeDefinition,
    StereotypeProperty
}
