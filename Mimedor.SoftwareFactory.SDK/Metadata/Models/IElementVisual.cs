namespace Mimedor.Metadata.Models;

/// <summary>
/// An element as drawn on a diagram.
/// </summary>
public interface IElementVisual
{
}
