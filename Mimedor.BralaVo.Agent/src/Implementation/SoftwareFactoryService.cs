/*
 * Fronts running, cancelling, restarting and shutting down a software-factory task and checking an
 * application's environment. Each call is forwarded by name to a separate handler fetched from the
 * dependency-injection container at call time. The service itself holds only the provider, and
 * GetRequiredService throws InvalidOperationException for a handler type that has no registration.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.SoftwareFactoryService;
using Mimedor.BralaVo.Agent.Implementation.SoftwareFactoryServiceHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimedor.BralaVo.Agent.Implementation
{
    public class SoftwareFactoryService : ISoftwareFactoryService
    {
        private readonly IServiceProvider _serviceProvider;

        public SoftwareFactoryService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Forwards the access token, solution path, application id and debugger flag untouched;
        /// nothing here checks them before RunSCH sees them.
        /// </summary>
        public async Task Run(string taskId, string accessToken, string solutionFileAbsolutePath, string applicationId, bool attachDebugger, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<RunSCH>().Handle(
                taskId: taskId,
                accessToken: accessToken,
                solutionFileAbsolutePath: solutionFileAbsolutePath,
                applicationId: applicationId,
                attachDebugger: attachDebugger,
                cancellationToken: cancellationToken);
        }

        public async Task Cancel(string taskId, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<CancelSCH>().Handle(
                taskId: taskId,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Restart forwards only the task id, access token and debugger flag; unlike Run, it passes
        /// no solution path or application id.
        /// </summary>
        public async Task Restart(string taskId, string accessToken, bool attachDebugger, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<RestartSCH>().Handle(
                taskId: taskId,
                accessToken: accessToken,
                attachDebugger: attachDebugger,
                cancellationToken: cancellationToken);
        }

        public async Task Shutdown(string taskId, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<ShutdownSCH>().Handle(
                taskId: taskId,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// The only member here that returns data: CheckEnvironmentSCH's response DTO is passed
        /// back as is.
        /// </summary>
        public async Task<CheckEnvironmentResponseDTO> CheckEnvironment(string applicationId, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<CheckEnvironmentSCH>().Handle(
                applicationId: applicationId,
                cancellationToken: cancellationToken);
        }
    }
}
