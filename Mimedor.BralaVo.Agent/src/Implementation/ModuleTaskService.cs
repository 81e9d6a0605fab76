/*
 * Exposes module-task operations by resolving a dedicated handler class from the
 * dependency-injection container on each call and awaiting its Handle method with the caller's
 * arguments passed by name. The service keeps no state besides the provider, so each operation's
 * behaviour lives entirely in its handler. GetRequiredService throws InvalidOperationException if
 * a handler type was never registered.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Implementation.ModuleTaskServiceHandlers;
using Microsoft.Extensions.DependencyInjection;
 
namespace Mimedor.BralaVo.Agent.Implementation
{
    public class ModuleTaskService : IModuleTaskService
    {
        private readonly IServiceProvider _serviceProvider;

        public ModuleTaskService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Returns the string produced by the ExecuteModuleTaskSCH handler unchanged; the handler
        /// is looked up only when this method runs, not at construction.
        /// </summary>
        public async Task<string> ExecuteModuleTask(string applicationId, string taskTypeId, List<string> args, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<ExecuteModuleTaskSCH>().Handle(
                applicationId: applicationId,
                taskTypeId: taskTypeId,
                args: args,
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Unlike ExecuteModuleTask, this takes a caller-supplied taskId plus a debugger flag and
        /// returns no result.
        /// </summary>
        public async Task ExecuteModuleTaskWithFileChanges(string taskId, string applicationId, string taskTypeId, List<string> args, bool attachDebugger, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<ExecuteModuleTaskWithFileChangesSCH>().Handle(
                taskId: taskId,
                applicationId: applicationId,
                taskTypeId: taskTypeId,
                args: args,
                attachDebugger: attachDebugger,
                cancellationToken: cancellationToken);
        }

        public async Task CancelModuleTask(string taskId, CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<CancelModuleTaskSCH>().Handle(
                taskId: taskId,
                cancellationToken: cancellationToken);
        }
    }
}
