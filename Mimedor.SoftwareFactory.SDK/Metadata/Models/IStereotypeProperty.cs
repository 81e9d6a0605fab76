namespace Mimedor.Metadata.Models;

/// <summary>
/// A stereotype property value as stored text.
/// </summary>
public interface IStereotypeProperty
{
    string Value { get; }
}
