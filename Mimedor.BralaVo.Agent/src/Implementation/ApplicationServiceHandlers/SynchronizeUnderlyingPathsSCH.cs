using System.IO;
using System.Linq;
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
    /// Renames the application's folder, file and packages to its saved name, as UpdateConfiguration
    /// does when asked to. The previous name is read from the application file's name, and
    /// nothing happens unless the options ask for it and the names differ.
    /// </summary>
    public async Task Handle(string applicationId, ApplicationRenameOptionsDTO options, CancellationToken cancellationToken = default)
    {
        var app = _solutionContext.GetApplication(applicationId);
        if (!options.RenameUnderlyingFiles || app.IsFileSystemInSync())
        {
            return;
        }

        // Watchers are taken off while the files move, and put back for the paths that still
        // exist afterwards.
        var subscriptions = _fileWatcher.UnsubscribeAll();
        try
        {
            var previousName = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(app.AbsolutePath));
            _taskTracker.StartTask($"Renaming application from '{previousName}' to '{app.Name}'", () =>
            {
                _solutionContext.RenameUnderlyingFilesForApplication(applicationId, previousName, app.Name, _taskTracker);
            });
        }
        finally
        {
            foreach (var subscription in subscriptions)
            {
                foreach (var criteria in subscription.Criteria.Where(x => !Path.Exists(x.Path)).ToList())
                {
                    subscription.Criteria.Remove(criteria);
                }

                if (subscription.Criteria.Count > 0)
                {
                    _fileWatcher.Subscribe(subscription);
                }
            }
        }
    }
}
