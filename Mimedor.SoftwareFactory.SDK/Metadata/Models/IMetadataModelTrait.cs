namespace Mimedor.Metadata.Models;

/// <summary>
/// A trait implemented by an element.
/// </summary>
public interface IMetadataModelTrait
{
}
