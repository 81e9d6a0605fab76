/*
 * Saves edited application settings while the search cache and file watching are suspended, then
 * restores both. It clears the fast-search cache, removes every watcher subscription, updates and
 * saves the application, and hands a rename of the underlying files to the task tracker when asked
 * to and the name changed. The finally block reloads search from the solution and re-adds the
 * earlier subscriptions, first pruning watched paths that no longer exist.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.FastSearch;
using Mimedor.BralaVo.Agent.FileWatching;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Agent.Services.FileWatching;

namespace Mimedor.BralaVo.Agent.Implementation.ApplicationServiceHandlers;

public class UpdateConfigurationSCH
{
    private readonly ISolutionContext _solutionContext;
    private readonly IMapper _mapper;
    private readonly ITaskTracker _taskTracker;
    private readonly IEventPublishingFileWatcher _fileWatcher;
    private readonly IFastSearchService _fastSearchService;

    public UpdateConfigurationSCH(ISolutionContext solutionContext, IMapper mapper, ITaskTracker taskTracker, IEventPublishingFileWatcher fileWatcher, IFastSearchService fastSearchService)
    {
        _solutionContext = solutionContext;
        _mapper = mapper;
        _taskTracker = taskTracker;
        _fileWatcher = fileWatcher;
        _fastSearchService = fastSearchService;
    }
    
    public async Task<ApplicationSettingsSavedResultDTO> Handle(ApplicationSettingsDTO dto, ApplicationRenameOptionsDTO options, CancellationToken cancellationToken = default)
    {
        // Clear the solution cache first, then unsubscribe from all file-watcher events:
        _fastSearchService.ClearCache();
        // The subscriptions are kept so that the finally block can add them again. That block runs
        // even if the update throws.
        var subscriptions = _fileWatcher.UnsubscribeAll();

        try
        {
            var app = _solutionContext.GetApplication(dto.Id);
            // Captured before Update so that a name change can be detected and the rename is given
            // both the old and new names.
            var previousName = app.Name;
            app.Update(
                name:  dto.Name,
                description: dto.Description,
                relativeLocation: dto.RelativeLocation,
                icon: dto.Icon,
                iconType: dto.IconType,
                metadataNamingConvention: dto.MetadataNamingConvention);

            app.SaveAllChanges();

            // Example: renaming 'Sales' to 'Orders' with RenameUnderlyingFiles set starts the
            // rename. Saving with the same name, or with the option off, skips it.
            if (options.RenameUnderlyingFiles && previousName != dto.Name)
            {
                _taskTracker.StartTask($"Renaming application from '{previousName}' to '{dto.Name}'", () =>
                {
                    _solutionContext.RenameUnderlyingFilesForApplication(dto.Id, previousName, dto.Name, _taskTracker);
                });
            }

            // The result reports whether the file system matches the saved application, read
            // again so that a rename done above is seen.
            return ApplicationSettingsSavedResultDTO.Create(_solutionContext.GetApplication(dto.Id).IsFileSystemInSync());
        }
        finally
        {
            _fastSearchService.LoadSolution(_solutionContext);
            foreach (var subscription in subscriptions)
            {
                // Probably not needed, but just in case :/
                foreach (var criteria in subscription.Criteria.Where(x => !Path.Exists(x.Path)).ToList())
                {
                    subscription.Criteria.Remove(criteria);
                }

                // A subscription left with no criteria after pruning is dropped rather than
                // re-added.
                if (subscription.Criteria.Count > 0)
                {
                    _fileWatcher.Subscribe(subscription);
                }
            }
        }
    }
}
