/*
 * Declares a solution's read-only identity, a settable optional icon kind, and lookup of its
 * applications singly or all together.
 */
using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A solution and its applications.
/// </summary>
public interface ISolutionPersistable
{
    string Id { get; }
    string Name { get; }
    /// <summary>
    /// Nullable, so a solution can hold no icon kind at all.
    /// </summary>
    IconType? IconType { get; set; }
    IReadOnlyCollection<IApplicationPersistable> GetApplications();
    IApplicationPersistable GetApplication(string applicationId);
}
