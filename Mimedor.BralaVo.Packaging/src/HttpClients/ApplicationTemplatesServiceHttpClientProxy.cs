/*
 * Calls the module server's application-templates API to search templates, fetch template details,
 * download a template package and upload one. The search, details and download requests run inside
 * IModuleServerHelper.PerformWithHealthCheck, which supplies the cancellation token that the inner
 * HTTP call uses. Every call goes through IHttpClientService with isForModules set, so the shared
 * service may redirect the host before sending. The details and download calls map a missing
 * resource to null. Upload sends a raw stream with PUT and relies on the shared service to throw
 * when the request fails. Dispose holds nothing to release.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates.ApplicationTemplatesSearch;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.ApplicationTemplates.GetApplicationTemplateDetails;

namespace Mimedor.BralaVo.Packaging.HttpClients;

public class ApplicationTemplatesServiceHttpClientProxy : IApplicationTemplatesService, IDisposable
{
    private readonly Uri _baseUri;
    private readonly string _serverAddress;
    private readonly IHttpClientService _httpClientService;
    private readonly IModuleServerHelper _moduleServerHelper;

    public ApplicationTemplatesServiceHttpClientProxy(
        string serverAddress,
        IHttpClientService httpClientService,
        IModuleServerHelper moduleServerHelper)
    {
        _baseUri = new Uri(new Uri(serverAddress), "api/v2/application-templates/");
        _serverAddress = serverAddress;
        _httpClientService = httpClientService;
        _moduleServerHelper = moduleServerHelper;
    }

    public async Task<PagedResultDto<ApplicationTemplateSearchResultDto>> ApplicationTemplatesSearchAsync(
        ApplicationTemplatesSearchQuery query,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var path = "search";
            string fullRequestUri = new Uri(_baseUri, path).AbsoluteUri;
            // The URI is built before the helper runs, and the request is created inside the
            // delegate. The helper passes in its own token, which must be forwarded to the HTTP
            // call in place of the outer one.
            var response = await _moduleServerHelper.PerformWithHealthCheck(_serverAddress, cancellationToken,
                innerCancellationToken => _httpClientService.PostAsJsonAsync(fullRequestUri, query,
                    returnNullOnNotFound: false, isForModules: true, cancellationToken: innerCancellationToken));

            if (!response.IsSuccessStatusCode)
            {
                throw new WebApiClientServiceProxyRemoteException(
                    response.StatusCode,
                    response.ReasonPhrase,
                    $"Request to {fullRequestUri} failed with status code {(int)response.StatusCode} {response.ReasonPhrase}.\n\n{response.Content.ReadAsStringAsync(cancellationToken).Result}");
            }

            return await response.Content.ReadAsAsync<PagedResultDto<ApplicationTemplateSearchResultDto>>(
                cancellationToken: cancellationToken);
        }
        catch (AggregateException e)
        {
            if (e.InnerExceptions.Count == 1)
                throw e.InnerExceptions.Single();

            throw;
        }
    }

    public async Task<ApplicationTemplateDetailsDto?> GetApplicationTemplateDetailsAsync(string identifier,
        string appTemplateVersion, CancellationToken cancellationToken = default)
    {
        try
        {
            // The segments are joined as given. Identifier "abc" and version "1.2.0" resolve to
            // ".../api/v2/application-templates/abc/1.2.0/details".
            var path = identifier + "/" + appTemplateVersion + "/details";
            string fullRequestUri = new Uri(_baseUri, path).AbsoluteUri;
            var response = await _moduleServerHelper.PerformWithHealthCheck(_serverAddress, cancellationToken,
                innerCancellationToken => _httpClientService.GetAsync(fullRequestUri,
                    returnNullOnNotFound: true, isForModules: true, cancellationToken: innerCancellationToken));

            // This is null because returnNullOnNotFound is true: the shared service returns null
            // for a 404 and also for a 500, so both cases reach callers as "no such template".
            if (response == null)
            {
                return null;
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new WebApiClientServiceProxyRemoteException(
                    response.StatusCode,
                    response.ReasonPhrase,
                    $"Request to {fullRequestUri} failed with status code {(int)response.StatusCode} {response.ReasonPhrase}.\n\n{response.Content.ReadAsStringAsync(cancellationToken).Result}");
            }

            return await response.Content.ReadAsAsync<ApplicationTemplateDetailsDto>(
                cancellationToken: cancellationToken);
        }
        catch (AggregateException e)
        {
            if (e.InnerExceptions.Count == 1)
                throw e.InnerExceptions.Single();

            throw;
        }
    }

    public async Task<byte[]?> DownloadAsync(
        string identifier,
        string version,
        Action<ProgressAmount> onProgress,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The whole relative path is lowercased, including identifier and version. "Foo.Bar"
            // and "1.0.0-Beta" become
            // "artifacts/application-templates/foo.bar/1.0.0-beta/foo.bar.1.0.0-beta.iat",
            // resolved against the server address rather than the templates base.
            var fullRequestUri = new Uri(
                new Uri(_serverAddress),
                $"artifacts/application-templates/{identifier}/{version}/{identifier}.{version}.iat".ToLowerInvariant()
            ).AbsoluteUri;
            // The entire package is buffered in memory and then copied once more into the returned
            // array.
            using var destinationStream = new MemoryStream();
            var success = await _moduleServerHelper.PerformWithHealthCheck(_serverAddress, cancellationToken,
                innerCancellationToken => _httpClientService.DownloadFileAsync(fullRequestUri, destinationStream,
                    onProgress,
                    noticeLevel: OutdatedServerNoticeLevel.Error,
                    isForModules: true,
                    cancellationToken: innerCancellationToken));

            // DownloadFileAsync returns false when the response was null, which means 404 or 500.
            // An outdated server does not reach this branch, because the Error notice level makes
            // it throw.
            if (success == false)
            {
                return null;
            }

            destinationStream.Position = 0;
            return destinationStream.ToArray();
        }
        catch (AggregateException e)
        {
            if (e.InnerExceptions.Count == 1)
                throw e.InnerExceptions.Single();

            throw;
        }
    }

    public async Task UploadApplicationTemplateAsync(UploadApplicationTemplateCommand dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // This is resolved against the server address rather than _baseUri, so the URL has no
            // trailing slash, and a path inside the server address is kept only if that address
            // ends with a slash.
            var path = "api/v2/application-templates";
            var fullRequestUri = new Uri(new Uri(_serverAddress), path).AbsoluteUri;

            // The keys and values are appended without URL escaping. "force" is added only when
            // Force is true, so false is sent by leaving the key out.
            var queryString = new Dictionary<string, string>();
            if (dto.Force)
            {
                queryString.Add("force", "true");
            }

            if (dto.OrganizationId.HasValue)
            {
                queryString.Add("organizationId", dto.OrganizationId.Value.ToString());
            }

            if (queryString.Count > 0)
            {
                // For example, with both options set the URL ends in "?force=true&organizationId="
                // followed by the ToString() of the id.
                fullRequestUri = $"{fullRequestUri}?{string.Join('&', queryString.Select(x => $"{x.Key}={x.Value}"))}";
            }

            // Unlike the other calls, this one bypasses PerformWithHealthCheck and ignores the
            // returned response. Failures reach the caller only as exceptions thrown by
            // SendStream.
            await _httpClientService.SendStream(
                fullRequestUri,
                HttpMethod.Put,
                dto.Stream,
                isForModules: true,
                cancellationToken);
        }
        catch (AggregateException e)
        {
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
