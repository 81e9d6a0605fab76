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
}
