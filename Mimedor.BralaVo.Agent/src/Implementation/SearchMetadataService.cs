/*
 * Exposes metadata search, solution metadata loading, cache clearing and type-usage lookup, each
 * delegated to its own handler resolved from the dependency-injection container when the method is
 * called. Arguments and the cancellation token are forwarded by name, and each handler's result is
 * returned unchanged. A handler that was not registered makes GetRequiredService throw
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.SearchMetadataService;
using Mimedor.BralaVo.Agent.Implementation.SearchMetadataServiceHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimedor.BralaVo.Agent.Implementation
{
    public class SearchMetadataService : ISearchMetadataService
    {
        private readonly IServiceProvider _serviceProvider;

        public SearchMetadataService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task<List<FoundMetadataDTO>> SearchMetadata(string searchText, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<SearchMetadataSCH>().Handle(
                searchText: searchText,
                cancellationToken: cancellationToken);
        }

        public async Task<MetadataIndexingStatsDTO> LoadCurrentSolutionMetadata(CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<LoadCurrentSolutionMetadataSCH>().Handle(
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Returns only when ClearCacheSCH completes; there is no result to forward.
        /// </summary>
        public async Task ClearCache(CancellationToken cancellationToken = default)
        {
            await _serviceProvider.GetRequiredService<ClearCacheSCH>().Handle(
                cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Passes both the type id and the free-text filter to FindUsagesOfTypeSCH; any filtering
        /// or matching rules belong to that handler.
        /// </summary>
        public async Task<List<FoundMetadataDTO>> FindUsagesOfType(string typeId, string filterText, CancellationToken cancellationToken = default)
        {
            return await _serviceProvider.GetRequiredService<FindUsagesOfTypeSCH>().Handle(
                typeId: typeId,
                filterText: filterText,
                cancellationToken: cancellationToken);
        }
    }
}
