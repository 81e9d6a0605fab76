using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.FileWatching;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.ApplicationServiceHandlers;

public class SynchronizeUnderlyingPathsSCH
{
    private readonly ISolutionContext _solutionContext;
    private readonly IEventPublishingFileWatcher _fileWatcher;
    private readonly ITaskTracker _taskTracker;

    public SynchronizeUnderlyingPathsSCH(ISolutionContext solutionContext, IEventPublishingFileWatcher fileWatcher, ITaskTracker taskTracker)
    {
        _solutionContext = solutionContext;
        _fileWatcher = fileWatcher;
        _taskTracker = taskTracker;
    }

    /// <summary>
    /// This handler takes the context, file watcher and task tracker but does nothing with the
    /// options, so it returns at once.
    /// </summary>
    public async Task Handle(string applicationId, ApplicationRenameOptionsDTO options, CancellationToken cancellationToken = default)
    {
    }
}
