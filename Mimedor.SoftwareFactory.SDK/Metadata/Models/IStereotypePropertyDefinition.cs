namespace Mimedor.Metadata.Models;

/// <summary>
/// The definition of a stereotype property; its control type and options source decide the type
/// of the property's value.
/// </summary>
public interface IStereotypePropertyDefinition : IMetadataModel
{
    string Name { get; }
    StereotypePropertyControlType ControlType { get; }
    StereotypePropertyOptionsSource OptionsSource { get; }
}
