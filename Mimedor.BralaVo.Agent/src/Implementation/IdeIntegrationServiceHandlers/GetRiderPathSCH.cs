using System.Threading;
using System.Threading.Tasks;

using Mimedor.BralaVo.Agent.Contracts.IdeIntegrationService;
using Mimedor.BralaVo.IdeIntegration.Rider;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Agent.Implementation.IdeIntegrationServiceHandlers;

/// <summary>
/// Handler for <see cref="IdeIntegrationService.GetRiderPath(CancellationToken)"/>
/// </summary>
public class GetRiderPathSCH
{
    /// <summary>
    /// Initializes a new instance of <see cref="GetRiderPathSCH"/>
    /// </summary>
    public GetRiderPathSCH()
    {
    }

    /// <summary>
    /// Handler for <see cref="IdeIntegrationService.GetRiderPath(CancellationToken)"/>
    /// </summary>
    public async Task<string> Handle(CancellationToken cancellationToken = default)
    {
        try
        {
            // Reading the path can throw, so it stays inside the try. A failure is logged and
            // turned into a null result, which callers must handle as "not found".
            return RiderHelper.FilePath;
        }
        catch (System.Exception exception)
        {
            Log.Failure(exception);
            return null;
        }
    }
}
