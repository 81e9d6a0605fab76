namespace Mimedor.Metadata.Models;

/// <summary>
/// A basic mapping of an element, resolved like a type reference to the end of its path.
/// </summary>
public interface IElementMapping : ITypeReference
{
}
