namespace Mimedor.Metadata.Models;

/// <summary>
/// The application an element was loaded for.
/// </summary>
public interface IElementApplication
{
    string Id { get; }
}
