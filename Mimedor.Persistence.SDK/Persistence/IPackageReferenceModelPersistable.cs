namespace Mimedor.Persistence;

/// <summary>
/// A package's reference to another package.
/// </summary>
public interface IPackageReferenceModelPersistable
{
}
