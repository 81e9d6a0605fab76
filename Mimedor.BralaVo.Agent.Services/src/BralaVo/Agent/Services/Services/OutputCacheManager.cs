/*
 * Responds to module install, uninstall, update and settings-change events by marking that
 * module's entry in the application's persisted output cache as invalidated. Each handler finishes
 * synchronously and returns a completed task.
 */
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence.Events;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Agent.Services.Events;
using Mimedor.BralaVo.Common.Publishing.Handlers;
using JetBrains.Annotations;

namespace Mimedor.BralaVo.Agent.Services.Services
{
    [UsedImplicitly]
    public class OutputCacheManager :
        IEventHandler<ModuleInstalledEvent>,
        IEventHandler<ModuleUninstalledEvent>,
        IEventHandler<ModuleUpdatedEvent>,
        IEventHandler<ModuleSettingsUpdatedEvent>
    {
        private readonly ISolutionContext _solutionContext;

        public OutputCacheManager(ISolutionContext solutionContext)
        {
            _solutionContext = solutionContext;
        }

        public Task Handle(ModuleInstalledEvent @event)
        {
            InvalidateModule(@event.ModuleConfiguration.Id, @event.Application);
            return Task.CompletedTask;
        }

        public Task Handle(ModuleUninstalledEvent @event)
        {
            InvalidateModule(@event.ModuleConfiguration.Id, @event.Application);
            return Task.CompletedTask;
        }

        public Task Handle(ModuleUpdatedEvent @event)
        {
            // For an update, the entry invalidated is the one keyed by the previous module's Id.
            InvalidateModule(@event.UpdateFromModule.Id, @event.Application);
            return Task.CompletedTask;
        }

        public Task Handle(ModuleSettingsUpdatedEvent @event)
        {
            InvalidateModule(@event.ModuleId, @event.Application);
            return Task.CompletedTask;
        }

        private void InvalidateModule(string moduleId, ApplicationPersistable application)
        {
            // The cache is loaded again from the application's directory on every event, so
            // changes from earlier events that were already saved are seen.
            var appOutputCache = ApplicationOutputCachePersistable.Load(application.DirectoryPath);
            // If the module has no cache entry, or its entry is already invalidated, the method
            // returns without saving; only a real change is written back.
            if (!appOutputCache.InstalledModulesById.TryGetValue(moduleId, out var moduleOutputCache) ||
                moduleOutputCache.Invalidated)
            {
                return;
            }

            moduleOutputCache.Invalidated = true;
            appOutputCache.Save();
        }
    }
}
