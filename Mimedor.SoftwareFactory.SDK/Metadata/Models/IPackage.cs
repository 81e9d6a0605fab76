namespace Mimedor.Metadata.Models;

/// <summary>
/// A package of a designer, itself usable as a referenced type.
/// </summary>
public interface IPackage : ICanBeReferencedType
{
    string ApplicationId { get; }
    string DesignerId { get; }
}
