/*
 * Page number and page size for a module search. The class has no constructor of its own, so both
 * start at 0.
 */
namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules.ModulesSearch;

public class ModulesPagingCriteriaDto
{
    public int PageNumber { get; set; }
    public int PageSize { get; set; }

    public static ModulesPagingCriteriaDto Create(int pageNumber, int pageSize)
    {
        return new ModulesPagingCriteriaDto
        {
            PageNumber = pageNumber,
            PageSize = pageSize
        };
    }
}
