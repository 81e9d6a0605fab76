using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Agent.Persistence.Api;

/// <summary>
/// Manager for handling loading and saving of solutions.
/// </summary>
public interface ISolutionPersistenceManager
{
    /// <summary>
    /// Loads the solution from a path off disk.
    /// </summary>
    /// <param name="path">Path to the solution.</param>
    /// <returns>Solution that was loaded from disk.</returns>
    /// <exception cref="PersistenceException">
    /// <para>
    /// Can be thrown with either of the following reasons:
    /// </para>
    /// <list type="bullet">
    ///     <item>Solution doesn't exist at the given path.</item>
    ///     <item>Solution cannot be loaded.</item>
    /// </list>
    /// </exception>
    SolutionPersistable Load(string path);
    
    /// <summary>
    /// Saves the specified solution to disk.
    /// </summary>
    /// <param name="solution">Solution to save.</param>
    /// <exception cref="PersistenceException">
    /// Thrown if the solution cannot be saved.
    /// </exception>
    void Save(SolutionPersistable solution);

    /// <summary>
    /// Creates new solution file.
    /// </summary>
    void CreateNew(SolutionPersistable solution);
}
