namespace Mimedor.Persistence;

/// <summary>
/// An application's reference to one of its designers.
/// </summary>
public interface IApplicationMetadataLocationPersistable
{
    IIconModelPersistable Icon { get; }
}
