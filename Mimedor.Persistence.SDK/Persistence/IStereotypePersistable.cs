namespace Mimedor.Persistence;

/// <summary>
/// A stereotype applied to an element.
/// </summary>
public interface IStereotypePersistable
{
    IStereotypePropertyPersistableCollection Properties { get; }
}
