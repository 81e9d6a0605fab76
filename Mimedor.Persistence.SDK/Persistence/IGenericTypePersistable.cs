namespace Mimedor.Persistence;

/// <summary>
/// A generic type parameter declared on an element.
/// </summary>
public interface IGenericTypePersistable
{
    string Id { get; }
    string Name { get; set; }
}
