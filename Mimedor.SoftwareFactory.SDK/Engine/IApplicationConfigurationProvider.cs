using System.Collections.Generic;
using Mimedor.Configuration;

namespace Mimedor.Engine;

/// <summary>
/// Gives the configuration of the solution and of the current (or a named) application.
/// </summary>
public interface IApplicationConfigurationProvider
{
    ISolutionConfig GetSolutionConfig();
    IApplicationConfig GetApplicationConfig();
    IApplicationConfig GetApplicationConfig(string applicationId);
    IEnumerable<IMimedorInstalledModule> GetInstalledModules();
    IApplicationSettingsProvider GetSettings();
    IGeneratedFilesProvider GeneratedFilesProvider();
    IGeneratedFilesProvider GeneratedFilesProvider(string applicationId);
}
