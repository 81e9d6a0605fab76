/*
 * Filter for a topic search, holding just a search string that is null until set.
 */
namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Documentation.TopicsSearch;

public class TopicsFilterCriteriaDto
{
    public TopicsFilterCriteriaDto()
    {
    }

    public string SearchString { get; set; }

    public static TopicsFilterCriteriaDto Create(string searchString)
    {
        return new TopicsFilterCriteriaDto
        {
            SearchString = searchString
        };
    }
}
