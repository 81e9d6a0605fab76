/*
 * Pairs topic paging and filter criteria into the argument of TopicsSearchAsync. Create sets both,
 * while the constructor leaves both null.
 */
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Documentation.TopicsSearch;

namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Documentation;

public class TopicsSearchQuery
{
    public TopicsSearchQuery()
    {
        PagingCriteria = null!;
        FilterCriteria = null!;
    }

    public TopicsPagingCriteriaDto PagingCriteria { get; set; }

    public TopicsFilterCriteriaDto FilterCriteria { get; set; }

    public static TopicsSearchQuery Create(TopicsPagingCriteriaDto pagingCriteria,
        TopicsFilterCriteriaDto filterCriteria)
    {
        return new TopicsSearchQuery
        {
            PagingCriteria = pagingCriteria,
            FilterCriteria = filterCriteria
        };
    }
}
