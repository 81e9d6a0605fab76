namespace Mimedor.Metadata.Models;

/// <summary>
/// A generic type parameter declared on an element.
/// </summary>
public interface IGenericType
{
    string Id { get; }
    string Name { get; }
}
