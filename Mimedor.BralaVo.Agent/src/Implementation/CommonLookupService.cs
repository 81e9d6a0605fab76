/*
 * Implements ICommonLookupService by resolving a lookup handler from the IServiceProvider per call
 * and returning its result unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.CommonLookupService;
using Mimedor.BralaVo.Agent.Implementation.CommonLookupServiceHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimedor.BralaVo.Agent.Implementation;

public class CommonLookupService : ICommonLookupService
{
    private readonly IServiceProvider _serviceProvider;

    public CommonLookupService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// GetRequiredService throws if this handler type is not registered.
    /// </summary>
    public async Task<List<ProjectTypeLookupDTO>> LookupProjectTypes(CancellationToken cancellationToken = default)
    {
        return await _serviceProvider.GetRequiredService<LookupProjectTypesSCH>().Handle(cancellationToken);
    }
}
