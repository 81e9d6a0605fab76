/*
 * Searches documentation topics on the module server by POSTing a query as JSON to
 * api/v2/topics/search and deserializing a paged result. The request runs inside
 * IModuleServerHelper.PerformWithHealthCheck using the token that helper supplies, and
 * isForModules lets the shared IHttpClientService rewrite the host. A non-success response is
 * turned into a WebApiClientServiceProxyRemoteException that carries the body text.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Documentation;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Documentation.TopicsSearch;

namespace Mimedor.BralaVo.Packaging.HttpClients;

public class DocumentationServiceHttpClientProxy : IDocumentationService, IDisposable
{
    private readonly Uri _baseUri;
    private readonly string _serverAddress;
    private readonly IHttpClientService _httpClientService;
    private readonly IModuleServerHelper _moduleServerHelper;

    public DocumentationServiceHttpClientProxy(
        ApplicationSettings appSettings,
        IHttpClientService httpClientService,
        IModuleServerHelper moduleServerHelper)
    {
        // Without a leading slash, the path keeps any directory in ServerAddress only when that
        // address ends with "/".
        _baseUri = new Uri(new Uri(appSettings.ServerAddress), "api/v2/topics/");
        _serverAddress = appSettings.ServerAddress;
        _httpClientService = httpClientService;
        _moduleServerHelper = moduleServerHelper;
    }

    public async Task<PagedResultDto<TopicsSearchResultDto>> TopicsSearchAsync(
        TopicsSearchQuery query,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var path = "search";
            string fullRequestUri = new Uri(_baseUri, path).AbsoluteUri;
            // The delegate must use innerCancellationToken, the token supplied by the health-check
            // helper, rather than the outer one.
            var response = await _moduleServerHelper.PerformWithHealthCheck(_serverAddress, cancellationToken,
                innerCancellationToken => _httpClientService.PostAsJsonAsync(fullRequestUri, query, 
                    returnNullOnNotFound: false, isForModules: true, cancellationToken: innerCancellationToken));

            if (!response.IsSuccessStatusCode)
            {
                throw new WebApiClientServiceProxyRemoteException(
                    response.StatusCode,
                    response.ReasonPhrase,
                    $"Request to {fullRequestUri} failed with status code {(int) response.StatusCode} {response.ReasonPhrase}.\n\n{response.Content.ReadAsStringAsync(cancellationToken).Result}");
            }

            return await response.Content.ReadAsAsync<PagedResultDto<TopicsSearchResultDto>>(
                cancellationToken: cancellationToken);
        }
        catch (AggregateException e)
        {
            // This unwraps the single exception that a blocking .Result wraps; any other aggregate
            // is rethrown as it is.
            if (e.InnerExceptions.Count == 1)
                throw e.InnerExceptions.Single();

            throw;
        }
    }

    #region IDisposable Members

    public void Dispose()
    {
    }

    #endregion
}
