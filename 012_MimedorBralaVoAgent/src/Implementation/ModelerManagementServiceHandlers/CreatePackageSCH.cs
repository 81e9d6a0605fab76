using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.ModelerManagementServiceHandlers;

/// <summary>
/// Holds the solution context but defines no handling method yet.
/// </summary>
public class CreatePackageSCH
{
    private readonly ISolutionContext _solutionContext;

    public CreatePackageSCH(ISolutionContext solutionContext)
    {
        _solutionContext = solutionContext;
    }
}
