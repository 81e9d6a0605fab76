/*
 * Implements IDocumentationService as a dispatcher. Each method resolves its handler from the
 * IServiceProvider at call time and returns that handler's list unchanged, with the cancellation
 * token passed straight through.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Contracts.DocumentationService;
using Mimedor.BralaVo.Agent.Implementation.DocumentationServiceHandlers;
using Microsoft.Extensions.DependencyInjection;

namespace Mimedor.BralaVo.Agent.Implementation;

public class DocumentationService : IDocumentationService
{
    private readonly IServiceProvider _serviceProvider;

    public DocumentationService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// Forwards both the application id and the context id to the handler in that order.
    /// </summary>
    public async Task<List<DocumentationTopicDto>> GetApplicationTopics(string applicationId, string contextId, CancellationToken cancellationToken = default)
    {
        return await _serviceProvider.GetRequiredService<GetApplicationTopicsSCH>().Handle(applicationId, contextId, cancellationToken);
    }

    /// <summary>
    /// Passes the search term on as given, without trimming or checking it.
    /// </summary>
    public async Task<List<DocumentationTopicDto>> SearchAllTopics(string searchTerm, CancellationToken cancellationToken = default)
    {
        return await _serviceProvider.GetRequiredService<SearchAllTopicsSCH>().Handle(searchTerm, cancellationToken);
    }
}
