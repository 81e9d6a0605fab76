/*
 * Indexes the current solution's metadata for fast search and reports totals added up over every
 * application that was loaded.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.SearchMetadataService;
using Mimedor.BralaVo.Agent.FastSearch;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.Implementation.SearchMetadataServiceHandlers
{
    public class LoadCurrentSolutionMetadataSCH
    {
        private readonly IFastSearchService _fastSearchService;
        private readonly ISolutionContext _solutionContext;

        public LoadCurrentSolutionMetadataSCH(IFastSearchService fastSearchService, ISolutionContext solutionContext)
        {
            _fastSearchService = fastSearchService;
            _solutionContext = solutionContext;
        }

        public async Task<MetadataIndexingStatsDTO> Handle(CancellationToken cancellationToken = default)
        {
            // ToArray makes sure the loaded results are enumerated only once, even though four
            // sums follow.
            var appMetadataLoaded = _fastSearchService.LoadSolution(_solutionContext).ToArray();
            // The four figures are plain sums. Two apps with 100 and 50 elements give 150. An
            // empty solution gives zero for all four.
            return MetadataIndexingStatsDTO.Create(appMetadataLoaded.Sum(x => x.NoOfElements), appMetadataLoaded.Sum(x => x.NoOfAssociations), appMetadataLoaded.Sum(x => x.NoOfPackages), appMetadataLoaded.Sum(x => x.DurationMs));
        }
    }
}
