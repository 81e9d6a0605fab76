namespace Mimedor.Persistence;

/// <summary>
/// One property value of an applied stereotype.
/// </summary>
public interface IStereotypePropertyPersistable
{
    string Value { get; set; }
}
