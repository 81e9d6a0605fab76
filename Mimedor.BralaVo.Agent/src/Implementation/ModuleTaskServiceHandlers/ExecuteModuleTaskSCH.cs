/*
 * Runs one module task and returns its string result. It first gets an existing task agent or
 * starts one through ModuleTaskAgentManager, using the solution's file path, the client version
 * and the current auth token. It then calls DebounceShutdown on the agent and awaits the task with
 * the given arguments.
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
    public class ExecuteModuleTaskSCH
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ISolutionContext _solutionContext;

        public ExecuteModuleTaskSCH(
            IEventAggregator eventAggregator,
            ISolutionContext solutionContext)
        {
            _eventAggregator = eventAggregator;
            _solutionContext = solutionContext;
        }

        public async Task<string> Handle(
            string applicationId,
            string taskTypeId,
            List<string> args,
            CancellationToken cancellationToken = default)
        {
            // ContextId stays null here, while the file-changes handler passes its task id.
            // Debugging is always off for this path.
            var agent = await ModuleTaskAgentManager.GetOrStartAsync(new ModuleTaskExecutionContextResponse
            {
                ContextId = null,
                ApplicationId = applicationId,
                IslnFile = _solutionContext.AbsoluteFilePath,
                ClientVersion = ClientVersion.Version,
                AttachDebugger = false,
                AccessToken = TokenAccessUtil.GetAuthToken(),
            }, _eventAggregator);
            // This is called before the task is sent, with 10000 as its argument.
            agent.DebounceShutdown(10000);

            // The list is copied to an array for the call. A null list fails here, after the agent
            // has already been obtained.
            return await agent
                .ExecuteModuleTask(taskTypeId, args.ToArray());
        }
    }
}
