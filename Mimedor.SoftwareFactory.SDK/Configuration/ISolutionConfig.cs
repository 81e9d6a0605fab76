/*
 * Exposes the generated solution's id, file path, root folder and name, and looks up its
 * applications' configurations by id, all together, or as references.
 */
using System.Collections.Generic;

namespace Mimedor.Configuration;

/// <summary>
/// The solution being generated and its applications.
/// </summary>
public interface ISolutionConfig
{
    string Id { get; }
    string SolutionFilePath { get; }
    string SolutionRootLocation { get; }
    string SolutionName { get; }
    IApplicationConfig GetApplicationConfig(string applicationId);
    IEnumerable<IApplicationConfig> GetApplicationConfigs();
    IReadOnlyList<IApplicationReference> GetApplicationReferences();
}
