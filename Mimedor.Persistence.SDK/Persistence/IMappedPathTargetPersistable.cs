namespace Mimedor.Persistence;

/// <summary>
/// One step of a mapping path.
/// </summary>
public interface IMappedPathTargetPersistable
{
    ITypeReferencePersistable TypeReference { get; set; }
}
