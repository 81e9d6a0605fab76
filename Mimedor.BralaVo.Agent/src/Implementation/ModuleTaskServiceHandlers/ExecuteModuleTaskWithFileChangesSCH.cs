/*
 * Runs one module task that applies file changes, tied to a caller-supplied task id. The handler
 * builds the execution context with the task id as ContextId, the solution's file path, the client
 * version, the current auth token and the caller's debugger flag. It gets or starts an agent
 * through ModuleTaskAgentManager with that context. It then awaits the task and returns no result.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Agent.Utils;
using Mimedor.BralaVo.Common;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.BralaVo.Agent.Implementation.ModuleTaskServiceHandlers
{
    public class ExecuteModuleTaskWithFileChangesSCH
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ISolutionContext _solutionContext;

        public ExecuteModuleTaskWithFileChangesSCH(
            IEventAggregator eventAggregator,
            ISolutionContext solutionContext)
        {
            _eventAggregator = eventAggregator;
            _solutionContext = solutionContext;
        }

        public async Task Handle(
            string taskId,
            string applicationId,
            string taskTypeId,
            List<string> args,
            bool attachDebugger,
            CancellationToken cancellationToken = default)
        {
            // Unlike the plain execute handler, this one passes attachDebugger through and makes
            // no DebounceShutdown call on the agent.
            var agent = await ModuleTaskAgentManager.GetOrStartAsync(new ModuleTaskExecutionContextResponse
            {
                ContextId = taskId,
                ApplicationId = applicationId,
                IslnFile = _solutionContext.AbsoluteFilePath,
                ClientVersion = ClientVersion.Version,
                AttachDebugger = attachDebugger,
                AccessToken = TokenAccessUtil.GetAuthToken(),
            }, _eventAggregator);
            // The task id is passed both in the context above and in this call.
            await agent
                .ExecuteModuleTaskWithFileChanges(taskId, taskTypeId, args.ToArray());
        }
    }
}
