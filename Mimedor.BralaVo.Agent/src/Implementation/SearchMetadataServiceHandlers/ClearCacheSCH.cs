/*
 * Empties the fast-search service's cache on request and returns no data; the cancellation token
 * is not used.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.FastSearch;

namespace Mimedor.BralaVo.Agent.Implementation.SearchMetadataServiceHandlers
{
    public class ClearCacheSCH
    {
        private readonly IFastSearchService _fastSearchService;

        public ClearCacheSCH(IFastSearchService fastSearchService)
        {
            _fastSearchService = fastSearchService;
        }

        public async Task Handle(CancellationToken cancellationToken = default)
        {
            _fastSearchService.ClearCache();
        }
    }
}
