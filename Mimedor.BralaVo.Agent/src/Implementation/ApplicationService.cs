/*
 * Implements IApplicationService as a thin dispatcher. Each method resolves its matching handler
 * type from the IServiceProvider at call time and awaits that handler's Handle method, passing its
 * arguments and cancellation token through unchanged. The service itself keeps no state besides
 * the provider, so handler lifetimes, and any state the handlers share, follow how they are
 * registered in the container. GetRequiredService throws if a handler type is not registered, so
 * every handler used here must be registered alongside this service.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.ApplicationService;
using Mimedor.BralaVo.Agent.Implementation.ApplicationServiceHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimedor.BralaVo.Agent.Implementation;

public class ApplicationService : IApplicationService
{
    /// <summary>
    /// The only field, used solely to resolve a handler per call; handlers are not cached between
    /// calls.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    public ApplicationService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public async Task<ApplicationDTO> GetApplication(string applicationId, CancellationToken cancellationToken = default)
    {
        // Returns the handler's result unchanged; any exception from the handler propagates to the
        // caller.
        return await _serviceProvider.GetRequiredService<GetApplicationSCH>().Handle(applicationId, cancellationToken);
    }

    public async Task<List<ApplicationLookupDTO>> LookupApplications(CancellationToken cancellationToken = default)
    {
        return await _serviceProvider.GetRequiredService<LookupApplicationsSCH>().Handle(cancellationToken);
    }

    /// <summary>
    /// Takes an application path rather than an id and hands it to its handler as given.
    /// </summary>
    public async Task<ApplicationLookupDTO> LookupApplication(string applicationPath, CancellationToken cancellationToken = default)
    {
        return await _serviceProvider.GetRequiredService<LookupApplicationSCH>().Handle(applicationPath, cancellationToken);
    }

    public async Task<ApplicationSettingsDTO> GetConfiguration(string applicationId, CancellationToken cancellationToken = default)
    {
        return await _serviceProvider.GetRequiredService<GetConfigurationSCH>().Handle(applicationId, cancellationToken);
    }

    /// <summary>
    /// Passes both the settings DTO and the rename options in one call, so the handler receives the
    /// two together.
    /// </summary>
    public async Task<ApplicationSettingsSavedResultDTO> UpdateConfiguration(ApplicationSettingsDTO dto, ApplicationRenameOptionsDTO options, CancellationToken cancellationToken = default)
    {
        return await _serviceProvider.GetRequiredService<UpdateConfigurationSCH>().Handle(dto, options, cancellationToken);
    }

    /// <summary>
    /// Has no result; completion of the returned task only means the handler's Handle finished.
    /// </summary>
    public async Task SynchronizeUnderlyingPaths(string applicationId, ApplicationRenameOptionsDTO options, CancellationToken cancellationToken = default)
    {
        await _serviceProvider.GetRequiredService<SynchronizeUnderlyingPathsSCH>().Handle(applicationId, options, cancellationToken);
    }
    /// <summary>
    /// Like LookupApplication, this is keyed by an application path, not an application id.
    /// </summary>
    public async Task DeleteApplication(string applicationPath, CancellationToken cancellationToken = default)
    {
        await _serviceProvider.GetRequiredService<DeleteApplicationSCH>().Handle(applicationPath, cancellationToken);
    }

    public async Task SetDesignerEnabled(
        string applicationId,
        string designerId,
        bool isEnabled,
        CancellationToken cancellationToken = default)
    {
        // Forwards the designer id and the enabled flag without checking them.
        await _serviceProvider.GetRequiredService<SetDesignerEnabledSCH>().Handle(applicationId, designerId, isEnabled, cancellationToken);
    }

    public async Task UpdateModuleSettings(
        string applicationId,
        ApplicationModuleSettingsDTO dto,
        CancellationToken cancellationToken = default)
    {
        await _serviceProvider.GetRequiredService<UpdateModuleSettingsSCH>().Handle(applicationId, dto, cancellationToken);
    }

    public async Task CopyApplication(ApplicationCopyDTO dto, CancellationToken cancellationToken = default)
    {
        await _serviceProvider.GetRequiredService<CopyApplicationSCH>().Handle(dto, cancellationToken);
    }

    public async Task PackageAsModule(ApplicationPackageAsModuleDTO dto, CancellationToken cancellationToken = default)
    {
        await _serviceProvider.GetRequiredService<PackageAsModuleSCH>().Handle(dto, cancellationToken);
    }

    public async Task<ApplicationPackageAsModuleSpecificationDTO> GetModuleSpecification(string applicationId, CancellationToken cancellationToken = default)
    {
        // Returns the specification produced by the handler for the given application id.
        return await _serviceProvider.GetRequiredService<GetModuleSpecificationSCH>().Handle(applicationId, cancellationToken);
    }
}
