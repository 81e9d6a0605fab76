namespace Mimedor.Persistence;

/// <summary>
/// A trait that an element or association end implements.
/// </summary>
public interface IImplementedTraitPersistable
{
    string Id { get; }
    string Name { get; set; }
}
