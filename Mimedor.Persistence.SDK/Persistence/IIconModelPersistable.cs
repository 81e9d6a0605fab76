namespace Mimedor.Persistence;

/// <summary>
/// An icon: its type and source.
/// </summary>
public interface IIconModelPersistable
{
    IconType Type { get; set; }
}
