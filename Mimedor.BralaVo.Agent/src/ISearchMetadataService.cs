/*
 * Contract for searching solution metadata, loading it to get indexing stats, clearing the cache,
 * and finding usages of a type.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.SearchMetadataService;

namespace Mimedor.BralaVo.Agent
{
    public interface ISearchMetadataService
    {
        Task<List<FoundMetadataDTO>> SearchMetadata(string searchText, CancellationToken cancellationToken = default);
        Task<MetadataIndexingStatsDTO> LoadCurrentSolutionMetadata(CancellationToken cancellationToken = default);
        Task ClearCache(CancellationToken cancellationToken = default);
        /// <summary>
        /// Narrows the usages of one type id by a filter text.
        /// </summary>
        Task<List<FoundMetadataDTO>> FindUsagesOfType(string typeId, string filterText, CancellationToken cancellationToken = default);
    }
}
