/*
 * Holds the two readonly dependencies that the other parts of the partial TaskTracker class share.
 */
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Utils
{
    public partial class TaskTracker
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ISolutionContext _solutionContext;
    }
}
