namespace Mimedor.Persistence;

/// <summary>
/// Designer settings for one end of an association type.
/// </summary>
public interface IAssociationEndSettings
{
    string SpecializationType { get; }
    string SpecializationTypeId { get; }
}
