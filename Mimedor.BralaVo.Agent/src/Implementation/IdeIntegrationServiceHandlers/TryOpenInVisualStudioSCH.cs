using System.Threading;
using System.Threading.Tasks;

using Mimedor.BralaVo.Agent.Contracts.IdeIntegrationService;
using Mimedor.BralaVo.IdeIntegration.Vs;

namespace Mimedor.BralaVo.Agent.Implementation.IdeIntegrationServiceHandlers;

/// <summary>
/// Handler for <see cref="IdeIntegrationService.TryOpenInVisualStudio"/>
/// </summary>
public class TryOpenInVisualStudioSCH
{
    /// <summary>
    /// Initializes a new instance of <see cref="TryOpenInVisualStudioSCH>"/>
    /// </summary>
    public TryOpenInVisualStudioSCH()
    {
    }

    /// <summary>
    /// Handler for <see cref="IdeIntegrationService.TryOpenInVisualStudio"/>
    /// </summary>
    public async Task<bool> Handle(TryOpenInVisualStudioDto dto, CancellationToken cancellationToken = default)
    {
        // This only tries an instance that is already running and reports success as a bool. It
        // never starts a new one, so a false result means the caller has to fall back on its own.
        return VsDteHelper.TryOpenFileInExistingInstance(dto.FilePath, dto.LocationType, dto.LocationValue);
    }
}
