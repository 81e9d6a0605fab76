namespace Mimedor.Metadata.Models;

/// <summary>
/// The diagram held by an element.
/// </summary>
public interface IDiagram
{
}
