/*
 * Implements IIdeIntegrationService by resolving the matching handler from the IServiceProvider on
 * each call and returning that handler's result unchanged. The cancellation token is forwarded as
 * given, and the service holds no other state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.IdeIntegrationService;
using Mimedor.BralaVo.Agent.Implementation.IdeIntegrationServiceHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimedor.BralaVo.Agent.Implementation;

public class IdeIntegrationService : IIdeIntegrationService
{
    private readonly IServiceProvider _serviceProvider;

    public IdeIntegrationService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public async Task<bool> TryOpenInVisualStudio(TryOpenInVisualStudioDto dto, CancellationToken cancellationToken = default)
    {
        // Returns the handler's boolean as is, so a false result comes from the handler, not from
        // this method.
        return await _serviceProvider.GetRequiredService<TryOpenInVisualStudioSCH>().Handle(dto, cancellationToken);
    }

    public async Task<string> GetRiderPath(CancellationToken cancellationToken = default)
    {
        // Returns the handler's string unchanged, including null if the handler returns it.
        return await _serviceProvider.GetRequiredService<GetRiderPathSCH>().Handle(cancellationToken);
    }

    public async Task<List<VisualStudioInstanceDto>> GetVisualStudioInstances(CancellationToken cancellationToken = default)
    {
        // Returns the handler's list of instances without filtering it.
        return await _serviceProvider.GetRequiredService<GetVisualStudioInstancesSCH>().Handle(cancellationToken);
    }
}
