namespace Mimedor.Metadata.Models;

/// <summary>
/// A package's reference to another package.
/// </summary>
public interface IPackageReference
{
}
