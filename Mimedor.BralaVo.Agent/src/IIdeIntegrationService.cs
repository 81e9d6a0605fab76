/*
 * Declares asynchronous editor integration calls: TryOpenInVisualStudio reports its outcome as a
 * bool, GetRiderPath returns a string, and GetVisualStudioInstances returns a list of instance
 * DTOs.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Agent
{
    public interface IIdeIntegrationService
    {
        Task<bool> TryOpenInVisualStudio(Contracts.IdeIntegrationService.TryOpenInVisualStudioDto dto, CancellationToken cancellationToken = default);
        Task<string> GetRiderPath(CancellationToken cancellationToken = default);
        Task<List<Contracts.IdeIntegrationService.VisualStudioInstanceDto>> GetVisualStudioInstances(CancellationToken cancellationToken = default);
    }
}
