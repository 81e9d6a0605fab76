namespace Mimedor.Persistence;

/// <summary>
/// Designer settings for one element type.
/// </summary>
public interface IElementSettings
{
}
