/*
 * Contract for loading a solution with per-application indexing stats, clearing the cache and
 * searching types, with at most 30 results by default.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Services.Api;

namespace Mimedor.BralaVo.Agent.FastSearch;

public interface IFastSearchService
{
    IEnumerable<ApplicationMetadataIndexingStats> LoadSolution(ISolutionContext solutionContext);
    void ClearCache();
    List<RegisteredElement> SearchTypes(string searchText, string? referenceTypeId = null, int maxResults = 30);
}
