/*
 * Page number and page size for a documentation topic search; both are 0 until set.
 */
namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Documentation.TopicsSearch;

public class TopicsPagingCriteriaDto
{
    public TopicsPagingCriteriaDto()
    {
    }

    public int PageNumber { get; set; }
    public int PageSize { get; set; }

    public static TopicsPagingCriteriaDto Create(int pageNumber, int pageSize)
    {
        return new TopicsPagingCriteriaDto
        {
            PageNumber = pageNumber,
            PageSize = pageSize
        };
    }
}
