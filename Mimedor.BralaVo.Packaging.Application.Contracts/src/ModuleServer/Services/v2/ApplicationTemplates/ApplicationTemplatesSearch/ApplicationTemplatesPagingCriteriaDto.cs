/*
 * Page number and page size for a template search, set directly or via Create; both default to 0.
 */
namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates.ApplicationTemplatesSearch;

public class ApplicationTemplatesPagingCriteriaDto
{
    public int PageNumber { get; set; }
    public int PageSize { get; set; }

    public static ApplicationTemplatesPagingCriteriaDto Create(int pageNumber, int pageSize)
    {
        return new ApplicationTemplatesPagingCriteriaDto
        {
            PageNumber = pageNumber,
            PageSize = pageSize
        };
    }
}
