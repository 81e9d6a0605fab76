using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Mimedor.BralaVo.Agent.Contracts.IdeIntegrationService;
using Mimedor.BralaVo.IdeIntegration.Vs;
using Mimedor.Utils.Logging;

using NuGet.Versioning;

namespace Mimedor.BralaVo.Agent.Implementation.IdeIntegrationServiceHandlers;

/// <summary>
/// Handler for <see cref="IdeIntegrationService.GetVisualStudioInstances(CancellationToken)"/>
/// </summary>
public class GetVisualStudioInstancesSCH
{
    /// <summary>
    /// Initializes a new instance of <see cref="GetVisualStudioInstancesSCH"/>
    /// </summary>
    public GetVisualStudioInstancesSCH()
    {
    }

    /// <summary>
    /// Handler for <see cref="IdeIntegrationService.GetVisualStudioInstances(CancellationToken)"/>
    /// </summary>
    public async Task<List<VisualStudioInstanceDto>> Handle(CancellationToken cancellationToken = default)
    {
        // Sorted so that stable releases are preferred over pre-releases:
        return (await VisualStudioHelper.GetVersions())
            .OrderBy(x => x.IsPreRelease ? 1 : 0)
            .ThenBy(x => SemanticVersion.Parse(x.SemanticVersion))
            .Select(x => new VisualStudioInstanceDto
            {
                ExecutablePath = x.ExecutablePath,
                DisplayName = x.DisplayName,
                Milestone = x.Milestone,
                IsPreRelease = x.IsPreRelease,
                SemanticVersion = x.SemanticVersion,
            }).ToList();
    }
}
