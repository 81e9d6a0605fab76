/*
 * Runs a paged search for application templates in a repository chosen on each call, and maps
 * every hit to a sample search-result row. The category key becomes an optional template type, and
 * the running client version is sent with the search criteria. The only state is the injected
 * provider, so calls do not affect one another.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts;
using Mimedor.BralaVo.Agent.Contracts.LocalSamplesService;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.ApplicationTemplate;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.SoftwareFactory.SharedMessaging;

namespace Mimedor.BralaVo.Agent.Implementation.LocalSamplesServiceHandlers;

public class SearchSamplesSCH
{
    /// <summary>
    /// Maps a repository address to the repository that is searched; it is used once per Handle
    /// call.
    /// </summary>
    private readonly IApplicationTemplateRepositoryProvider _sampleRepositoryProvider;

    public SearchSamplesSCH(IApplicationTemplateRepositoryProvider sampleRepositoryProvider)
    {
        _sampleRepositoryProvider = sampleRepositoryProvider;
    }

    /// <summary>
    /// Only PageSize and PageNumber are copied from the request's paging criteria. Each row's image
    /// is the template's cover image URL, or its icon source when the cover is null. For example, a
    /// sample without a cover image is listed with its icon.
    /// </summary>
    public async Task<PagedResultDTO<SampleSearchResultDTO>> Handle(string assetRepositoryAddress, string searchString, string categoryFilter, bool includePrerelease, bool includeIncompatible, PagedSearchCriteriaDTO pagingCriteria, CancellationToken cancellationToken = default)
    {
        // The repository is resolved per call from the caller-supplied address.
        var repo = _sampleRepositoryProvider.Resolve(assetRepositoryAddress);

        // The category filter must be one of the four known keys. "*" searches all template types,
        // and anything else throws before any search runs.
        var sampleResult = await repo.Search(new ApplicationTemplateSearchCriteria(
            searchString: searchString,
            templateType: categoryFilter switch
            {
                "application-template" => TemplateType.ApplicationTemplate,
                "sample-solution" => TemplateType.SampleSolution,
                "module-building" => TemplateType.ModuleBuilding,
                "*" => null,
                _ => throw new InvalidOperationException($"Unknown template type: {categoryFilter}")
            },
            clientVersion: ClientVersion.Version,
            includePrerelease: includePrerelease,
            includeIncompatible: includeIncompatible
        ), new PagedSearchCriteria()
        {
            PageSize = pagingCriteria.PageSize,
            PageNumber = pagingCriteria.PageNumber,
        }, cancellationToken);

        // Paging figures are taken from the repository's result, not from the request.
        return new PagedResultDTO<SampleSearchResultDTO>(
            totalCount: sampleResult.TotalCount,
            pageCount: sampleResult.PageCount,
            pageSize: sampleResult.PageSize,
            page: sampleResult.Page,
            data: sampleResult.Data.Select(x => SampleSearchResultDTO.Create(
                identifier: x.Identifier,
                version: x.Version,
                name: x.Name,
                shortDescription: x.ShortDescription,
                imageUrl: x.CoverImageUrl ??  x.Icon.Source,
                priority: x.Priority
            )).ToList()
        );
    }
}
