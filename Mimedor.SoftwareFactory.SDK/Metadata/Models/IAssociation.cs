namespace Mimedor.Metadata.Models;

/// <summary>
/// A relationship between two elements, held as its source and target ends.
/// </summary>
public interface IAssociation : IMetadataModel
{
    IAssociationEnd SourceEnd { get; }
    IAssociationEnd TargetEnd { get; }
    string SpecializationType { get; }
    string SpecializationTypeId { get; }
}
