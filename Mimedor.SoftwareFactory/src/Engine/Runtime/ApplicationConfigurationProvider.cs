/*
 * Answers configuration queries from one solution config. Calls without an application id use the
 * id given at construction, and every settings or generated-files provider is built anew on each
 * call.
 */
using System.Collections.Generic;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.SoftwareFactory.Engine.Codebase;

namespace Mimedor.SoftwareFactory.Engine.Runtime
{
    /// <summary>
    /// Serves the configuration of the solution and, by default, of the application being run.
    /// </summary>
    internal class ApplicationConfigurationProvider : IApplicationConfigurationProvider
    {
        private readonly string _applicationId;
        private readonly ISolutionConfig _solutionConfig;

        public ApplicationConfigurationProvider(string applicationId, ISolutionConfig solutionConfig)
        {
            _applicationId = applicationId;
            _solutionConfig = solutionConfig;
        }

        public ISolutionConfig GetSolutionConfig() => _solutionConfig;

        public IApplicationConfig GetApplicationConfig() => GetApplicationConfig(_applicationId);

        /// <summary>
        /// Every per-application lookup, including the parameterless ones, goes through the
        /// solution config. An unknown id therefore behaves as the solution config's own lookup
        /// does.
        /// </summary>
        public IApplicationConfig GetApplicationConfig(string applicationId) => _solutionConfig.GetApplicationConfig(applicationId);

        public IEnumerable<IMimedorInstalledModule> GetInstalledModules() => GetApplicationConfig().Modules;

        /// <summary>
        /// Nothing is cached here, so a settings change in the config shows up in the next
        /// provider.
        /// </summary>
        public IApplicationSettingsProvider GetSettings() => new ApplicationSettingsProvider(GetApplicationConfig());

        public IGeneratedFilesProvider GeneratedFilesProvider() => GeneratedFilesProvider(_applicationId);

        public IGeneratedFilesProvider GeneratedFilesProvider(string applicationId) => new GeneratedFilesProvider(GetApplicationConfig(applicationId));
    }
}
