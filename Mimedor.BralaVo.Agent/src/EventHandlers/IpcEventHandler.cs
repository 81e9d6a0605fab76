/*
 * Bridges agent-side domain events to the IPC side: each Handle overload takes one event type,
 * maps or formats its data, and publishes a matching message through the NodeIpcProxies event
 * aggregator. Some events become typed messages for application, designer, package and
 * bulk-operation changes, and others become console lines at info, warn or error level. The
 * overloads share no state beyond the injected aggregator and publish independently, so messages
 * go out in the order in which events are handled. Application changes are the one case that
 * publishes two messages per event.
 */
using System;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.IpcEvents;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Persistence.Events;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Common.Publishing.Handlers;
using Mimedor.BralaVo.Packaging.Events;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Services.Events;
using Newtonsoft.Json;
using ApplicationChangedMessage = Mimedor.BralaVo.Agent.IpcEvents.ApplicationChangedMessage;
using ApplicationDesignerSettingsChangedMessage = Mimedor.BralaVo.Agent.IpcEvents.ApplicationDesignerSettingsChangedMessage;
using ApplicationSettingsChangedMessage = Mimedor.BralaVo.Agent.IpcEvents.ApplicationSettingsChangedMessage;
using BulkModuleOperationFinishedMessage = Mimedor.BralaVo.Agent.IpcEvents.BulkModuleOperationFinishedMessage;
using BulkModuleOperationStartedMessage = Mimedor.BralaVo.Agent.IpcEvents.BulkModuleOperationStartedMessage;
using ConsoleOutputMessage = Mimedor.BralaVo.Agent.IpcEvents.ConsoleOutputMessage;
using DesignerErrorStatusChangedEvent = Mimedor.BralaVo.Agent.IpcEvents.DesignerErrorStatusChangedEvent;
using IEventAggregator = Mimedor.BralaVo.Agent.NodeIpcProxies.IEventAggregator;
using ModuleDownloadingMessage = Mimedor.BralaVo.Agent.IpcEvents.ModuleDownloadingMessage;
using PackageReferenceAddedMessage = Mimedor.BralaVo.Agent.IpcEvents.PackageReferenceAddedMessage;
using PackageReferenceRemovedMessage = Mimedor.BralaVo.Agent.IpcEvents.PackageReferenceRemovedMessage;
using PackageReferenceUpdatedMessage = Mimedor.BralaVo.Agent.IpcEvents.PackageReferenceUpdatedMessage;
using PackageUpdatedMessage = Mimedor.BralaVo.Agent.IpcEvents.PackageUpdatedMessage;

namespace Mimedor.BralaVo.Agent.EventHandlers;

/// <summary>
/// Most overloads are async with no await, so they finish synchronously and any exception from
/// mapping or Publish comes back inside the returned task; the two bulk-operation overloads are not
/// async and would throw directly.
/// </summary>
public class IpcEventHandler : 
    IEventHandler<ModuleInstallFailedEvent>,
    IEventHandler<ModuleUninstalledEvent>,
    IEventHandler<ModuleInstalledEvent>,
    IEventHandler<ModuleUpdatedEvent>,
    IEventHandler<UnassignedTemplateCreatedEvent>,
    IEventHandler<TemplateOutputsUpdatedEvent>,
    IEventHandler<ApplicationChangedEvent>,
    IEventHandler<ModuleSettingsUpdatedEvent>,
    IEventHandler<ApplicationDesignerSettingsChangedEvent>,
    IEventHandler<ModuleDownloadingEvent>,
    IEventHandler<MigrationProgressEvent>,
    IEventHandler<MigrationFailureEvent>,
    IEventHandler<PackageReferenceAddedEvent>,
    IEventHandler<PackageReferenceUpdatedEvent>,
    IEventHandler<PackageUpdatedEvent>,
    IEventHandler<PackageReferenceRemovedEvent>,
    IEventHandler<ApplicationInstallationInfoEvent>,
    IEventHandler<ApplicationInstallationErrorEvent>,
    IEventHandler<BulkModuleOperationStartedEvent>,
    IEventHandler<BulkModuleOperationFinishedEvent>
{
    private readonly IEventAggregator _eventAggregator;
    private readonly ISolutionContext _solutionContext;

    public IpcEventHandler(IEventAggregator eventAggregator, ISolutionContext solutionContext)
    {
        _eventAggregator = eventAggregator;
        _solutionContext = solutionContext;
    }
    
    /// <summary>
    /// Both messages are mapped from the same Application, the lookup view first and the settings
    /// view second, so subscribers receive them in that order for one change.
    /// </summary>
    public async Task Handle(ApplicationChangedEvent @event)
    {
        _eventAggregator.Publish(new ApplicationChangedMessage
        {
            Application = @event.Application.MapToDTO<Mimedor.BralaVo.Agent.Contracts.ApplicationService.ApplicationLookupDTO>()
        });
        
        _eventAggregator.Publish(new ApplicationSettingsChangedMessage
        {
            AppSettings = @event.Application.MapToDTO<Mimedor.BralaVo.Agent.Contracts.ApplicationService.ApplicationSettingsDTO>()
        });
    }

    /// <summary>
    /// Only the settings message is sent; the lookup message that ApplicationChangedEvent also
    /// produces is not sent for module setting updates.
    /// </summary>
    public async Task Handle(ModuleSettingsUpdatedEvent @event)
    {
        _eventAggregator.Publish(new ApplicationSettingsChangedMessage
        {
            AppSettings = @event.Application.MapToDTO<Mimedor.BralaVo.Agent.Contracts.ApplicationService.ApplicationSettingsDTO>()
        });
    }

    public async Task Handle(ApplicationDesignerSettingsChangedEvent @event)
    {
        // The settings are mapped with explicit source and target types, then serialized with
        // camel-case property names, so the message carries a JSON string in which a property
        // named SomeOption appears as someOption.
        var serialized = JsonConvert.SerializeObject(@event.Settings.MapToDTOExplicit<DesignerSettingsPersistable, Mimedor.BralaVo.Agent.Contracts.CommonPackages.Settings.ModelerSettingsDTO>(), new JsonSerializerSettings
            {
                ContractResolver =
                    new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            });
        
        _eventAggregator.Publish(new ApplicationDesignerSettingsChangedMessage
        {
            ApplicationId = @event.ApplicationId,
            DesignerId = @event.DesignerId,
            Settings = serialized
        });
    }

    /// <summary>
    /// Publishes an error line of the form "Failed to install &lt;id&gt; &lt;version&gt;:
    /// &lt;message&gt;".
    /// </summary>
    public async Task Handle(ModuleInstallFailedEvent @event)
    {
        _eventAggregator.Publish(
            ConsoleOutputMessage.Error($"Failed to install {@event.ModuleId} {@event.Version}: {@event.Message}"));
    }

    public async Task Handle(ModuleUninstalledEvent @event)
    {
        _eventAggregator.Publish(
            ConsoleOutputMessage.Info(
                $"Uninstalled {@event.ModuleConfiguration.Id} {@event.ModuleConfiguration.Version}"));
    }
    
    /// <summary>
    /// Reported only as a console warning naming the template Id, its target role and the
    /// designer's name; no status message is sent from here.
    /// </summary>
    public async Task Handle(UnassignedTemplateCreatedEvent @event)
    {
        _eventAggregator.Publish(
            ConsoleOutputMessage.Warn(
                $"Unassigned template [{@event.Template.Id}] targeting role [{@event.Template.TargetRole}] created in designer [{@event.Designer.Name}]"));
    }
        
    /// <summary>
    /// HasErrors comes from the count of unassigned template outputs: an empty collection publishes
    /// false, and one or more outputs publish true. HasWarnings is always false from this handler.
    /// </summary>
    public async Task Handle(TemplateOutputsUpdatedEvent @event)
    {
        _eventAggregator.Publish(new DesignerErrorStatusChangedEvent
        {
            ApplicationId = @event.ApplicationId,
            DesignerId = @event.Designer.Id,
            HasErrors = @event.UnassignedTemplateOutputs.Count > 0,
            HasWarnings = false
        });
    }

    /// <summary>
    /// The byte counts are forwarded unchanged; no percentage or rate is computed here.
    /// </summary>
    public async Task Handle(ModuleDownloadingEvent @event)
    {
        _eventAggregator.Publish(new ModuleDownloadingMessage(@event.ModuleId, @event.Version, @event.DoneBytes,
            @event.TotalBytes));
    }

    public async Task Handle(ModuleInstalledEvent @event)
    {
        _eventAggregator.Publish(
            ConsoleOutputMessage.Info($"Installed " +
                $"{@event.ModuleConfiguration.Id} {@event.ModuleConfiguration.Version}"));
    }

    /// <summary>
    /// Equal version strings, such as 2.1.0 and 2.1.0, are reported as a reinstall without any
    /// parsing. Only differing strings are parsed into NuGetVersion and compared: a target that
    /// compares greater than or equal to the source is reported as Updated, anything lower as
    /// Downgraded, so two spellings that compare equal as versions also read as Updated.
    /// </summary>
    public async Task Handle(ModuleUpdatedEvent @event)
    {
        if (@event.UpdateFromModule.Version == @event.UpdateToModule.Version)
        {
            _eventAggregator.Publish(
                ConsoleOutputMessage.Info(
                    $"Reinstalled {@event.UpdateToModule.Id} {@event.UpdateToModule.Version} "));
        }
        else if (new NuGetVersion(@event.UpdateToModule.Version) >= new NuGetVersion(@event.UpdateFromModule.Version))
        {
            _eventAggregator.Publish(
                ConsoleOutputMessage.Info(
                    $"Updated {@event.UpdateToModule.Id}: {@event.UpdateFromModule.Version} -> {@event.UpdateToModule.Version} "));
        }
        else
        {
            _eventAggregator.Publish(
                ConsoleOutputMessage.Info(
                    $"Downgraded {@event.UpdateToModule.Id}: {@event.UpdateFromModule.Version} -> {@event.UpdateToModule.Version} "));
        }
    }

    public async Task Handle(MigrationProgressEvent @event)
    {
        // A null message is replaced by an empty string, so a console line is still published for
        // every progress event.
        _eventAggregator.Publish(ConsoleOutputMessage.Info(@event.Message ?? ""));
    }

    public async Task Handle(MigrationFailureEvent @event)
    {
        // Same null handling as the progress handler, but at error level.
        _eventAggregator.Publish(ConsoleOutputMessage.Error(@event.Message ?? ""));
    }

    public async Task Handle(ApplicationInstallationInfoEvent @event)
    {
        // Installation info follows the same null-to-empty rule at info level.
        _eventAggregator.Publish(ConsoleOutputMessage.Info(@event.Message ?? ""));
    }

    public async Task Handle(ApplicationInstallationErrorEvent @event)
    {
        // Installation errors follow the same null-to-empty rule at error level.
        _eventAggregator.Publish(ConsoleOutputMessage.Error(@event.Message ?? ""));
    }

    public async Task Handle(PackageReferenceAddedEvent @event)
    {
        // Wraps the reference's fields into a PackageIdentifierModelDTO, with null as the third
        // argument, and pairs it with the Id of the package that gained the reference.
        _eventAggregator.Publish(new PackageReferenceAddedMessage(@event.Package.Id,
            Mimedor.BralaVo.Agent.Contracts.CommonPackages.PackageIdentifierModelDTO.Create(@event.Reference.PackageId, @event.Reference.Name, null,
                @event.Reference.AbsolutePath, @event.Reference.IsExternal, @event.Reference.Module, @event.Reference.AddedByUser)));
    }

    public async Task Handle(PackageReferenceUpdatedEvent @event)
    {
        // Builds the reference DTO exactly as the added handler does; only the message type
        // differs.
        _eventAggregator.Publish(new PackageReferenceUpdatedMessage(@event.Package.Id,
            Mimedor.BralaVo.Agent.Contracts.CommonPackages.PackageIdentifierModelDTO.Create(@event.Reference.PackageId, @event.Reference.Name, null,
                @event.Reference.AbsolutePath, @event.Reference.IsExternal, @event.Reference.Module, @event.Reference.AddedByUser)));
    }

    public async Task Handle(PackageUpdatedEvent @event)
    {
        // Describes the package itself rather than a reference: Id, Name and AbsolutePath come
        // from the package, and the positions the reference handlers fill from IsExternal, Module
        // and AddedByUser are set to false, null and false.
        _eventAggregator.Publish(new PackageUpdatedMessage(Mimedor.BralaVo.Agent.Contracts.CommonPackages.PackageIdentifierModelDTO.Create(@event.Package.Id, @event.Package.Name, null,
            @event.Package.AbsolutePath, false, null, false)));
    }

    public async Task Handle(PackageReferenceRemovedEvent @event)
    {
        // Same DTO construction as the added and updated reference handlers, sent as a removal for
        // the owning package's Id.
        _eventAggregator.Publish(new PackageReferenceRemovedMessage(@event.Package.Id, Mimedor.BralaVo.Agent.Contracts.CommonPackages.PackageIdentifierModelDTO.Create(@event.Reference.PackageId, @event.Reference.Name,
            null, @event.Reference.AbsolutePath, @event.Reference.IsExternal, @event.Reference.Module, @event.Reference.AddedByUser)));
    }

    public Task Handle(BulkModuleOperationStartedEvent @event)
    {
        // The event's data is ignored; a parameterless start message is published and an already
        // completed task returned, so an exception from Publish propagates synchronously.
        _eventAggregator.Publish(new BulkModuleOperationStartedMessage());
        return Task.CompletedTask;
    }

    public Task Handle(BulkModuleOperationFinishedEvent @event)
    {
        // Counterpart to the start handler, with the same synchronous shape.
        _eventAggregator.Publish(new BulkModuleOperationFinishedMessage());
        return Task.CompletedTask;
    }
}
