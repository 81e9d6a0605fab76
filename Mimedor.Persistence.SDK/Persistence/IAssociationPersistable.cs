namespace Mimedor.Persistence;

/// <summary>
/// An association between two elements.
/// </summary>
public interface IAssociationPersistable
{
    IAssociationEndPersistable SourceEnd { get; }
    IAssociationEndPersistable TargetEnd { get; }
    IStereotypePersistableCollection Stereotypes { get; }
}
