namespace Mimedor.Metadata.Models;

/// <summary>
/// An advanced mapping hosted by an element.
/// </summary>
public interface IElementToElementMapping
{
    string TypeId { get; }
}
