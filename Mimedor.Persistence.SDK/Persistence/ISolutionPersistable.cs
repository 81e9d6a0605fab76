using System.Collections.Generic;

namespace Mimedor.Persistence;

/// <summary>
/// A solution and its applications.
/// </summary>
public interface ISolutionPersistable
{
    IconType? IconType { get; set; }
    IReadOnlyCollection<IApplicationPersistable> GetApplications();
    IApplicationPersistable GetApplication(string applicationId);
}
