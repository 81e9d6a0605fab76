namespace Mimedor.Metadata.Models;

/// <summary>
/// A metadata item identified by its id.
/// </summary>
public interface IMetadataModel
{
    string Id { get; }
}
