/*
 * Searches application templates in one asset repository and returns one page of results in
 * transfer form. The repository address selects the repository the provider resolves. The caller's
 * search text and prerelease and compatibility flags are combined with the agent's client version
 * into search criteria. The caller's paging values are copied into the packaging layer's paging
 * type.
 */
using System.Threading;
using System.Threading.Tasks;

using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.LocalApplicationTemplateService;
using Mimedor.BralaVo.Agent.Mapping;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.Packaging.Api;

namespace Mimedor.BralaVo.Agent.Implementation.LocalApplicationTemplateServiceHandlers;

/// <summary>
/// Handler for <see cref="LocalApplicationTemplateService.SearchApplicationTemplates"/>
/// </summary>
public class SearchApplicationTemplatesSCH
{
    private readonly IApplicationTemplateRepositoryProvider _applicationTemplateRepositoryProvider;

    /// <summary>
    /// Initializes a new instance of <see cref="SearchApplicationTemplatesSCH"/>
    /// </summary>
    public SearchApplicationTemplatesSCH(
        IApplicationTemplateRepositoryProvider applicationTemplateRepositoryProvider)
    {
        _applicationTemplateRepositoryProvider = applicationTemplateRepositoryProvider;
    }

    /// <summary>
    /// Handler for <see cref="LocalApplicationTemplateService.SearchApplicationTemplates"/>
    /// </summary>
    public async Task<PagedResultDTO<ApplicationTemplateSearchResultDTO>> Handle(
        string assetRepositoryAddress,
        string searchString,
        bool includePrerelease,
        bool includeIncompatible,
        PagedSearchCriteriaDTO pagingCriteria,
        CancellationToken cancellationToken = default)
    {
        // The template type is left at its default value, so the caller cannot narrow the search
        // by type. The client version comes from the agent itself rather than from the request.
        var result = await _applicationTemplateRepositoryProvider.Resolve(assetRepositoryAddress).Search(
            new ApplicationTemplateSearchCriteria(
                searchString: searchString,
                templateType: default,
                clientVersion: ClientVersion.Version,
                includePrerelease: includePrerelease,
                includeIncompatible: includeIncompatible
            ),
            new PagedSearchCriteria
            {
                PageSize = pagingCriteria.PageSize,
                PageNumber = pagingCriteria.PageNumber,
            },
            cancellationToken);

        // Total count, page count, page size and page number are copied unchanged from the
        // repository result. Only the data items are mapped to transfer objects.
        return new PagedResultDTO<ApplicationTemplateSearchResultDTO>(
            totalCount: result.TotalCount,
            pageCount: result.PageCount,
            pageSize: result.PageSize,
            page: result.Page,
            data: result.Data.MapToDTO<ApplicationTemplateSearchResult, ApplicationTemplateSearchResultDTO>());
    }
}
