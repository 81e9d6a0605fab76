namespace Mimedor.Metadata.Models;

/// <summary>
/// An icon given by its type and source.
/// </summary>
public interface IIconModel
{
}
