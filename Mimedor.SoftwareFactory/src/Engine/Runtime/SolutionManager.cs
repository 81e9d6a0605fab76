/*
 * Exposes one solution's configuration and builds an ApplicationManager for each requested
 * application from it. The services given to the constructor are shared by every
 * ApplicationManager it creates, except the module config manager, which is first narrowed to the
 * requested application. The solution name, root location and configs are read from the solution
 * config on each access.
 */
using System.Collections.Generic;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.Plugins;
using Mimedor.SoftwareFactory.Configuration;
using Mimedor.SoftwareFactory.Engine.ChangeManagement;
using Mimedor.SoftwareFactory.Engine.Metadata;
using Mimedor.SoftwareFactory.Eventing;
using Mimedor.SoftwareFactory.Modules;

namespace Mimedor.SoftwareFactory.Engine.Runtime
{
    internal class SolutionManager : ISolutionManager
    {
        private readonly ISolutionConfig _solutionConfig;
        private readonly IChangeManager _changeManager;
        private readonly IMetadataManager _metadataManager;
        private readonly ModuleConfigManager _moduleConfigManager;
        private readonly IMimedorModuleResolver _mimedorModuleResolver;
        private readonly IApplicationConfigurationProvider _applicationConfigurationProvider;
        private readonly IExecutionOutputLog _executionOutputLog;
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Stores the dependencies without checking them for null; they are only used when an
        /// application manager is created or a member is read.
        /// </summary>
        public SolutionManager(ISolutionConfig solutionConfig, IChangeManager changeManager, IMetadataManager metadataManager, ModuleConfigManager moduleConfigManager, IMimedorModuleResolver mimedorModuleResolver, IApplicationConfigurationProvider applicationConfigurationProvider, IExecutionOutputLog executionOutputLog, IFileSystem fileSystem)
        {
            _solutionConfig = solutionConfig;
            _changeManager = changeManager;
            _metadataManager = metadataManager;
            _moduleConfigManager = moduleConfigManager;
            _mimedorModuleResolver = mimedorModuleResolver;
            _applicationConfigurationProvider = applicationConfigurationProvider;
            _executionOutputLog = executionOutputLog;
            _fileSystem = fileSystem;
        }

        public string SolutionName => _solutionConfig.SolutionName;
        /// <summary>
        /// Returns a new ApplicationManager on every call, with no caching, so two calls for the
        /// same id give separate managers that still share the same change, metadata, output log
        /// and file system services. Each manager receives this instance as its solution manager,
        /// and the output cache and extensions are whatever the caller passes.
        /// </summary>
        public IApplicationManager CreateApplicationManager(string applicationId, ApplicationOutputCachePersistable outputCache, IEnumerable<IFactoryExtension> factoryExtensions)
        {
            return new ApplicationManager(
                application: _solutionConfig.GetApplicationConfig(applicationId: applicationId),
                solutionManager: this,
                changeManager: _changeManager,
                metadataManager: _metadataManager,
                moduleConfigManager: _moduleConfigManager.GetApplicationPackageManager(applicationId),
                outputCache: outputCache,
                mimedorModuleResolver: _mimedorModuleResolver,
                applicationConfigurationProvider: _applicationConfigurationProvider,
                factoryExtensions: factoryExtensions,
                executionOutputLog: _executionOutputLog,
                fileSystem: _fileSystem);
        }

        /// <inheritdoc />
        public ISolutionConfig GetSolutionConfig()
        {
            return _solutionConfig;
        }

        /// <inheritdoc />
        public IApplicationConfig GetApplicationConfig(string applicationId)
        {
            return _solutionConfig.GetApplicationConfig(applicationId: applicationId);
        }

        /// <summary>
        /// Read through on each access, so it follows the solution config's current value.
        /// </summary>
        public string RootLocation => _solutionConfig.SolutionRootLocation;
    }
}
