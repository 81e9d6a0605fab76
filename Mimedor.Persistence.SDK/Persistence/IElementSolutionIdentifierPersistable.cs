namespace Mimedor.Persistence;

/// <summary>
/// Identifies an element within the solution.
/// </summary>
public interface IElementSolutionIdentifierPersistable
{
}
