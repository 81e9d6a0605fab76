/*
 * Runs module migrations for one application through a ModuleTaskAgentManager host. Each public
 * method returns at once on an empty input; otherwise it starts a fresh host through CreateHost
 * and runs one migration per module in collection order. It then shuts that host down in a finally
 * block, so the host is stopped even when a migration throws. The solution context supplies the
 * solution file path, and the event aggregator is passed to the host on start.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.BralaVo.Agent.Implementations;

public class ModuleMigrationService : IModuleMigrationService
{
    private readonly ISolutionContext _solutionContext;
    private readonly IEventAggregator _eventAggregator;

    public ModuleMigrationService(ISolutionContext solutionContext, IEventAggregator eventAggregator)
    {
        _solutionContext = solutionContext;
        _eventAggregator = eventAggregator;
    }

    public async Task RunOnInstallMigrations(string applicationId, IReadOnlyCollection<string> moduleIds)
    {
        // Returning here avoids starting and stopping a host when no module needs migrating.
        if (moduleIds.Count == 0)
        {
            return;
        }

        var host = await CreateHost(applicationId);
        try
        {
            // Modules run one at a time, each awaited before the next. A failure stops the
            // remaining modules, but the finally block still shuts the host down.
            foreach (var moduleId in moduleIds)
            {
                await host.RunOnInstallMigrations(moduleId);
            }
        }
        finally
        {
            host.ShutDown();
        }
    }

    public async Task RunVersionChangeMigrations(string applicationId, IReadOnlyCollection<(string moduleId, string fromVersion, string toVersion)> modules)
    {
        if (modules.Count == 0)
        {
            return;
        }

        var host = await CreateHost(applicationId);
        try
        {
            // The tuple is deconstructed by position, so fromVersion becomes currentVersion and
            // toVersion becomes requiredVersion. For example, ("m", "1.0", "2.0") runs
            // RunMigrations("m", "1.0", "2.0").
            foreach (var (moduleId, currentVersion, requiredVersion) in modules)
            {
                await host.RunMigrations(moduleId, currentVersion, requiredVersion);
            }
        }
        finally
        {
            host.ShutDown();
        }
    }

    public async Task RunOnUninstallMigrations(string applicationId, IReadOnlyCollection<string> moduleIds)
    {
        if (moduleIds.Count == 0)
        {
            return;
        }

        var host = await CreateHost(applicationId);
        try
        {
            foreach (var moduleId in moduleIds)
            {
                await host.RunOnUninstallMigrations(moduleId);
            }
        }
        finally
        {
            host.ShutDown();
        }
    }

    /// <summary>
    /// Starts a host bound to the open solution file and this client version, without a debugger
    /// or access token. A running host was started before these modules changed and doesn't know
    /// them, so it is shut down first.
    /// </summary>
    private async Task<ModuleTaskAgentManager> CreateHost(string applicationId)
    {
        ModuleTaskAgentManager.Shutdown(null);
        return await ModuleTaskAgentManager.GetOrStartAsync(new ModuleTaskExecutionContextResponse
        {
            ApplicationId = applicationId,
            IslnFile = _solutionContext.AbsoluteFilePath,
            ClientVersion = Mimedor.BralaVo.Common.ClientVersion.Version,
            AttachDebugger = false,
            AccessToken = null,
        }, _eventAggregator);
    }
}
