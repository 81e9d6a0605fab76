/*
 * Starts or restarts the software factory host process for a task id. A process already running
 * under that id is either restarted in place or shut down before a new one is built. A new process
 * gets its start info from the environment, an execution context holding the token and paths, and
 * quoted arguments. A handler is attached so that each statistics message it sends is pushed to
 * analytics. The process is started only after that handler is attached.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.FileWatching;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Agent.Utils;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Common.Types;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.IdeIntegration;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Application.Contracts.ArchitectServer.DTOs.Analytics;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.BralaVo.Agent.Implementation.SoftwareFactoryServiceHandlers
{
    public class RunSCH
    {
        private readonly ISolutionContext _solutionContext;
        private readonly IEventAggregator _eventAggregator;
        private readonly IEventPublishingFileWatcher _eventPublishingFileWatcher;
        private readonly IAnalyticsService _analyticsClient;

        public RunSCH(
            ISolutionContext solutionContext,
            IEventAggregator eventAggregator,
            IEventPublishingFileWatcher eventPublishingFileWatcher,
            IAnalyticsService analyticsClient)
        {
            _solutionContext = solutionContext;
            _eventAggregator = eventAggregator;
            _eventPublishingFileWatcher = eventPublishingFileWatcher;
            _analyticsClient = analyticsClient;
        }

        public async Task Handle(string taskId, string accessToken, string solutionFileAbsolutePath, string applicationId, bool attachDebugger, CancellationToken cancellationToken = default)
        {
            // GetInstance returns null when no process is registered for this task id, and the
            // code then goes straight to a fresh start.
            var processManager = SoftwareFactoryProcessManager.GetInstance(taskId);
            if (processManager is not null)
            {
                // The common module is looked up by exact id among the current application's
                // modules.
                var commonPackage = _solutionContext.Application.Modules.FirstOrDefault(x => x.ModuleId == "Mimedor.Common");
                // Restarting in place needs "Mimedor.Common" at version 3.9.1-pre.0 or later; a
                // missing module, an unparseable version or an older version falls through to a
                // full shutdown and fresh start.
                if (commonPackage != null &&
                    NuGetVersion.TryParse(commonPackage.Version, out var commonVersion) &&
                    commonVersion >= NuGetVersion.Parse("3.9.1-pre.0"))
                {
                    // The restart is only requested of the running process, so the handler returns
                    // at once and never rebuilds the start info.
                    processManager.Restart(attachDebugger: false);
                    return;
                }

                // The old process must be stopped before the new one is created under the same
                // task id.
                SoftwareFactoryProcessManager.Shutdown(taskId);
            }

            // The executable, working directory and base arguments all come from the environment
            // helper, not from the request.
            var (fileName, workingDirectory, args) = EnvironmentHelpers.GetSoftwareFactoryHostStartInfo();

            // The token, solution path and application id given by the caller go to the host
            // through this context, not through the command line.
            var response = new ExecutionContextResponse()
            {
                TaskId = taskId,
                ApplicationId = applicationId,
                IslnFile = solutionFileAbsolutePath,
                AccessToken = accessToken,
                ClientVersion = ClientVersion.Version
            };

            // Two arguments follow the base ones: the debugger flag, as "True" or "False", and
            // this agent's process id, written with invariant culture. Every argument is then
            // wrapped in double quotes, so 1234 becomes "1234" with the quotes included.
            var appRunProcess = new SoftwareFactoryProcessManager(
                filePath: fileName,
                workingDirectory: workingDirectory,
                contextId: taskId,
                args.Append(attachDebugger.ToString())
                .Append(Environment.ProcessId.ToString(CultureInfo.InvariantCulture))
                .Select(x => $"\"{x}\""),
                eventAggregator: _eventAggregator,
                executionContextResponse: response);

            // Each statistics message goes to analytics. A value in AppliedFiles marks the run
            // Applied; a null marks it Staged.
            appRunProcess.OnStatisticsReceived += (sender, message) =>
            {
                // The push is not awaited, so the event handler returns at once. The handler's
                // cancellation token is captured and reused for every later push. Modules maps to
                // null when the message has none.
                _analyticsClient.PushSFExecutionStatsAsync(SoftwareFactoryExecutionStatisticsDTO.Create(
                    type: message.AppliedFiles.HasValue ? SoftwareFactoryExecutionStatisticType.Applied : SoftwareFactoryExecutionStatisticType.Staged,
                    solutionId: message.SolutionId,
                    solutionName: message.SolutionName,
                    applicationId: message.ApplicationId,
                    applicationName: message.ApplicationName,
                    totalManagedFiles: message.TotalManagedFiles,
                    totalManagedLines: message.TotalManagedLines,
                    totalManagedCharacters: message.TotalManagedCharacters,
                    detectedFiles: message.DetectedFiles,
                    detectedInsertions: message.DetectedInsertions,
                    detectedDeletions: message.DetectedDeletions,
                    detectedAddedFiles: message.DetectedAddedFiles,
                    detectedModifiedFiles: message.DetectedModifiedFiles,
                    detectedDeletedFiles: message.DetectedDeletedFiles,
                    appliedFiles: message.AppliedFiles,
                    appliedInsertions: message.AppliedInsertions,
                    appliedDeletions: message.AppliedDeletions,
                    appliedAddedFiles: message.AppliedAddedFiles,
                    appliedModifiedFiles: message.AppliedModifiedFiles,
                    appliedDeletedFiles: message.AppliedDeletedFiles,
                    correlationId: message.CorrelationId,
                    clientVersion: ClientVersion.Version,
                    executionDurationMs: message.ExecutionDurationMs,
                    modules: message.Modules?.Select(x => SoftwareFactoryExecutionStatisticsModuleIdentifierDTO.Create(
                        moduleId: x.ModuleId,
                        version: x.Version)).ToList()), cancellationToken);
            };
            // Starting after the statistics handler is attached means no early message is missed.
            appRunProcess.Start();
        }
    }
}
