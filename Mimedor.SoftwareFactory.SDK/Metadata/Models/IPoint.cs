namespace Mimedor.Metadata.Models;

/// <summary>
/// A position on a diagram.
/// </summary>
public interface IPoint
{
}
