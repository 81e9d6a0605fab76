/*
 * Contract for searching documentation topics, returning one page of results per call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Documentation.TopicsSearch;

namespace Mimedor.BralaVo.Packaging.Application.Contracts;

public interface IDocumentationService : IDisposable
{
    /// <summary>
    /// The query type is written fully qualified because it lives in the Documentation namespace,
    /// which the usings do not import.
    /// </summary>
    Task<PagedResultDto<TopicsSearchResultDto>> TopicsSearchAsync(
        Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Documentation.TopicsSearchQuery query, 
        CancellationToken cancellationToken = default);
}
