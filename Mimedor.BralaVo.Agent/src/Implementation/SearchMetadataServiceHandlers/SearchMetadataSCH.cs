/*
 * Runs a free-text metadata search across all types and maps up to 30 hits to FoundMetadataDTO
 * objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.CommonPackages;
using Mimedor.BralaVo.Agent.Contracts.SearchMetadataService;
using Mimedor.BralaVo.Agent.FastSearch;

namespace Mimedor.BralaVo.Agent.Implementation.SearchMetadataServiceHandlers
{
    public class SearchMetadataSCH
    {
        private readonly IFastSearchService _fastSearchService;

        public SearchMetadataSCH(IFastSearchService fastSearchService)
        {
            _fastSearchService = fastSearchService;
        }

        public async Task<List<FoundMetadataDTO>> Handle(string searchText, CancellationToken cancellationToken = default)
        {
            // A null type id means no type filter, unlike the find-usages handler.
            var find = _fastSearchService.SearchTypes(searchText, null, 30);
            return find.Select(x => FoundMetadataDTO.Create(x.ApplicationId, x.ApplicationName, x.DesignerId, x.DesignerName, x.Location, x.ElementId, x.ElementDisplay, x.SpecializationTypeId, x.SpecializationType, x.Icon is null ? null : IconDTO.Create(x.Icon.Type, x.Icon.Source), IconDTO.Create(x.DesignerIcon.Type, x.DesignerIcon.Source))).ToList();
        }
    }
}
