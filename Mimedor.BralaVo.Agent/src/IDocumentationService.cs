/*
 * Declares two asynchronous documentation lookups, both returning lists: topics for an application
 * within a given context id, and a search across all topics by term.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Agent
{
    public interface IDocumentationService
    {
        Task<List<Contracts.DocumentationService.DocumentationTopicDto>> GetApplicationTopics(string applicationId, string contextId, CancellationToken cancellationToken = default);
        Task<List<Contracts.DocumentationService.DocumentationTopicDto>> SearchAllTopics(string searchTerm, CancellationToken cancellationToken = default);
    }
}
