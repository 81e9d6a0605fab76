namespace Mimedor.Metadata.Models;

/// <summary>
/// A stereotype property value typed by its definition.
/// </summary>
public interface IStereotypeProperty<T>
{
    T Value { get; }
}
