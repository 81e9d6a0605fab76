namespace Mimedor.Metadata.Models;

/// <summary>
/// One mapped end of an advanced mapping.
/// </summary>
public interface IElementToElementMappedEnd
{
}
