namespace Mimedor.Persistence;

/// <summary>
/// A key/value metadata entry.
/// </summary>
public interface IGenericMetadataPersistable
{
    string Value { get; set; }
}
