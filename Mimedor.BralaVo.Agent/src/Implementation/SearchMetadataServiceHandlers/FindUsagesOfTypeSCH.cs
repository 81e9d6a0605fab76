/*
 * Finds metadata of one type whose text matches a filter and maps each hit to a FoundMetadataDTO
 * list.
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
    public class FindUsagesOfTypeSCH
    {
        private readonly IFastSearchService _fastSearchService;

        public FindUsagesOfTypeSCH(IFastSearchService fastSearchService)
        {
            _fastSearchService = fastSearchService;
        }

        public async Task<List<FoundMetadataDTO>> Handle(string typeId, string filterText, CancellationToken cancellationToken = default)
        {
            // The filter text is the search text and typeId limits the type, with at most 30
            // results asked for.
            var find = _fastSearchService.SearchTypes(filterText, typeId, 30);
            // A hit without an Icon maps to a null icon DTO, and the designer icon is always
            // wrapped.
            return find.Select(x => FoundMetadataDTO.Create(x.ApplicationId, x.ApplicationName, x.DesignerId, x.DesignerName, x.Location, x.ElementId, x.ElementDisplay, x.SpecializationTypeId, x.SpecializationType, x.Icon is null ? null : IconDTO.Create(x.Icon.Type, x.Icon.Source), IconDTO.Create(x.DesignerIcon.Type, x.DesignerIcon.Source))).ToList();
        }
    }
}
