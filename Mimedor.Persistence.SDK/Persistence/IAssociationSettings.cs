namespace Mimedor.Persistence;

/// <summary>
/// Designer settings for one association type and its two ends.
/// </summary>
public interface IAssociationSettings
{
    string SpecializationType { get; }
    string SpecializationTypeId { get; }
    IAssociationEndSettings SourceEnd { get; }
    IAssociationEndSettings TargetEnd { get; }
}
