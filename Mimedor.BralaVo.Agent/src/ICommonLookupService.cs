/*
 * Declares one asynchronous lookup that returns the available project types as a list.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Agent
{
    public interface ICommonLookupService
    {
        Task<List<Contracts.CommonLookupService.ProjectTypeLookupDTO>> LookupProjectTypes(CancellationToken cancellationToken = default);
    }
}
