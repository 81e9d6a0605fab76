/*
 * Pairs module paging and filter criteria into the argument of ModulesSearchAsync. Create sets
 * both, while new leaves both null despite their non-nullable types.
 */
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules.ModulesSearch;

namespace Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules;

public class ModulesSearchQuery
{
    public ModulesSearchQuery()
    {
        PagingCriteria = null!;
        FilterCriteria = null!;
    }

    public ModulesPagingCriteriaDto PagingCriteria { get; set; }

    public ModulesFilterCriteriaDto FilterCriteria { get; set; }

    public static ModulesSearchQuery Create(ModulesPagingCriteriaDto pagingCriteria,
        ModulesFilterCriteriaDto filterCriteria)
    {
        return new ModulesSearchQuery
        {
            PagingCriteria = pagingCriteria,
            FilterCriteria = filterCriteria
        };
    }
}
