namespace Mimedor.Metadata.Models;

/// <summary>
/// A size on a diagram.
/// </summary>
public interface ISize
{
}
