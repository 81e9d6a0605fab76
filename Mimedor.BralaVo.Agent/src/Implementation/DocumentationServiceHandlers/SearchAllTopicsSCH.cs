/*
 * Runs a free-text search over documentation topics through the packaging-layer documentation
 * service. Each hit is converted into the agent's topic transfer object. Only a single request is
 * made.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Mimedor.BralaVo.Agent.Contracts.DocumentationService;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Documentation;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Documentation.TopicsSearch;

namespace Mimedor.BralaVo.Agent.Implementation.DocumentationServiceHandlers;

/// <summary>
/// Handler for <see cref="DocumentationService.SearchAllTopics"/>
/// </summary>
public class SearchAllTopicsSCH
{
    private readonly Mimedor.BralaVo.Packaging.Application.Contracts.IDocumentationService _documentationService;
    /// <summary>
    /// Initializes a new instance of <see cref="SearchAllTopicsSCH>"/>
    /// </summary>
    public SearchAllTopicsSCH(Mimedor.BralaVo.Packaging.Application.Contracts.IDocumentationService documentationService)
    {
        _documentationService = documentationService;
    }

    /// <summary>
    /// Handler for <see cref="DocumentationService.SearchAllTopics"/>
    /// </summary>
    public async Task<List<DocumentationTopicDto>> Handle(string searchTerm, CancellationToken cancellationToken = default)
    {
        // The search is one request with paging arguments 1 and 1000, and only its Data is used.
        // Any further pages the service could report are never fetched.
        var topicsSearchResultDtos = (await _documentationService.TopicsSearchAsync(new TopicsSearchQuery
        {
            FilterCriteria = new TopicsFilterCriteriaDto
            {
                SearchString = searchTerm,
            },
            PagingCriteria = TopicsPagingCriteriaDto.Create(1, 1000),
        }, cancellationToken)).Data;
        // Search hits supply no priority here, so priority is set to null. Title, description,
        // icon, link, tags and context ids are copied across unchanged.
        return topicsSearchResultDtos
            .Select(x => DocumentationTopicDto.Create(x.Title, x.Description, x.IconUrl, x.Href, x.Tags, priority: null, contextIds: x.ContextIds))
            .ToList();
    }
}
