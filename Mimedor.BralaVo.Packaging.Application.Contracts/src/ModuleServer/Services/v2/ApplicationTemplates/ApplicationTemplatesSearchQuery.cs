/*
 * Pairs paging and filter criteria into the single argument of ApplicationTemplatesSearchAsync.
 */
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates.ApplicationTemplatesSearch;

namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates;

public class ApplicationTemplatesSearchQuery
{
    public ApplicationTemplatesSearchQuery()
    {
        // Both parts stay null until assigned, so an instance made with new carries neither part
        // until both are set.
        PagingCriteria = null!;
        FilterCriteria = null!;
    }

    public ApplicationTemplatesPagingCriteriaDto PagingCriteria { get; set; }

    public ApplicationTemplatesFilterCriteriaDto FilterCriteria { get; set; }

    public static ApplicationTemplatesSearchQuery Create(ApplicationTemplatesPagingCriteriaDto pagingCriteria,
        ApplicationTemplatesFilterCriteriaDto filterCriteria)
    {
        return new ApplicationTemplatesSearchQuery
        {
            PagingCriteria = pagingCriteria,
            FilterCriteria = filterCriteria
        };
    }
}
