using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.CommonLookupService;

namespace Mimedor.BralaVo.Agent.Implementation.CommonLookupServiceHandlers;

/// <summary>
/// Handler for <see cref="CommonLookupService.LookupProjectTypes"/>
/// </summary>
public class LookupProjectTypesSCH
{
    /// <summary>
    /// Initializes a new instance of <see cref="LookupProjectTypesSCH>"/>
    /// </summary>
    public LookupProjectTypesSCH()
    {
    }

    /// <summary>
    /// No catalogue of numbered project types ships with the agent (project types are defined per
    /// designer by modules), so the lookup is empty.
    /// </summary>
    public async Task<List<ProjectTypeLookupDTO>> Handle(CancellationToken cancellationToken = default)
    {
        return new List<ProjectTypeLookupDTO>();
    }
}
