/*
 * Implements the module service by turning each call into an HTTP request to one module server.
 * Detail and version lookups, searches and downloads run through the health-check helper, which
 * can cancel the request if the server is found unreachable; uploads are sent directly. For the
 * two version lookups, a null response from the HTTP service becomes a null result, and a failed
 * download returns null. Each method catches an AggregateException that holds a single inner
 * exception and rethrows that inner exception, so callers see the underlying error type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules.GetModuleVersionDetails;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules.GetModuleVersions;
using Mimedor.BralaVo.Packaging.Application.Contracts.ModuleServer.Services.v2.Modules.ModulesSearch;
using Mimedor.Utils;

namespace Mimedor.BralaVo.Packaging.HttpClients
{
    public class ModulesServiceHttpClientProxy : IModulesService, IDisposable
    {
        /// <summary>
        /// Relative endpoints in the lookup and search methods resolve against this base, and its
        /// trailing slash keeps them under /api/v2/modules/.
        /// </summary>
        private readonly Uri _baseUri;
        /// <summary>
        /// The raw address is the key for health checks and the root for download and upload URLs.
        /// </summary>
        private readonly string _serverAddress;
        private readonly IHttpClientService _httpClientService;
        private readonly IModuleServerHelper _moduleServerHelper;

        /// <summary>
        /// Instantiates the client proxy
        /// </summary>
        public ModulesServiceHttpClientProxy(string serverAddress, IHttpClientService httpClientService, IModuleServerHelper moduleServerHelper)
        {
            // The leading slash makes the path rooted, so any path already in serverAddress is
            // replaced by /api/v2/modules/.
            _baseUri = new Uri(new Uri(serverAddress), $"/api/v2/modules/");
            _serverAddress = serverAddress;
            _httpClientService = httpClientService;
            _moduleServerHelper = moduleServerHelper;
        }

        public async Task<ModuleVersionDetailsDto> GetModuleVersionDetailsAsync(string moduleId, string moduleVersion, CancellationToken cancellationToken = default)
        {
            try
            {
                var endpoint = $"{moduleId}/{moduleVersion}/details";
                var fullRequestUri = new Uri(_baseUri, endpoint).AbsoluteUri;
                // The lambda receives the linked token, so a failed health check cancels the GET;
                // the caller's token is still used to read the body.
                var response = await _moduleServerHelper.PerformWithHealthCheck(_serverAddress, cancellationToken, innerCancellationToken =>
                {
                    return _httpClientService.GetAsync(fullRequestUri, true, true, innerCancellationToken);
                });
                // A null response is returned as a null result rather than raised as an error.
                if (response == null)
                {
                    return null;
                }

                return await response.Content.ReadAsAsync<ModuleVersionDetailsDto>(cancellationToken);
            }
            catch (AggregateException e)
            {
                // A lone inner exception is rethrown on its own so callers can catch its real
                // type; with several, the aggregate is rethrown unchanged.
                if (e.InnerExceptions.Count == 1)
                {
                    throw e.InnerExceptions.Single();
                }

                throw;
            }
        }
        
        public async Task<List<ModuleVersionDto>> GetModuleVersionsAsync(
            string moduleId,
            bool includePreRelease,
            bool includeIncompatible,
            string clientVersion,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // The booleans appear as True or False in the query string, and a null
                // clientVersion becomes an empty value.
                var endpoint = $"{moduleId}/versions?includePreRelease={includePreRelease}&includeIncompatible={includeIncompatible}&clientVersion={clientVersion}";
                var fullRequestUri = new Uri(_baseUri, endpoint).AbsoluteUri;
                var response = await _moduleServerHelper.PerformWithHealthCheck(_serverAddress, cancellationToken, innerCancellationToken =>
                {
                    return _httpClientService.GetAsync(fullRequestUri, true, true, innerCancellationToken);
                });
                if (response == null)
                {
                    return null;
                }

                return await response.Content.ReadAsAsync<List<ModuleVersionDto>>(cancellationToken);
            }
            catch (AggregateException e)
            {
                if (e.InnerExceptions.Count == 1)
                {
                    throw e.InnerExceptions.Single();
                }

                throw;
            }
        }

        public async Task<PagedResultDto<ModuleSearchResultDto>> ModulesSearchAsync(ModulesSearchQuery query, CancellationToken cancellationToken = default)
        {
            try
            {
                // The query is posted as JSON to the search endpoint under the base path.
                var fullRequestUri = new Uri(_baseUri, $"search").AbsoluteUri;

                var response = await _moduleServerHelper.PerformWithHealthCheck(_serverAddress, cancellationToken, innerCancellationToken =>
                {
                    return _httpClientService.PostAsJsonAsync(fullRequestUri, query, false, true, innerCancellationToken);
                });

                return await response.Content.ReadAsAsync<PagedResultDto<ModuleSearchResultDto>>(cancellationToken);
            }
            catch (AggregateException e)
            {
                if (e.InnerExceptions.Count == 1)
                {
                    throw e.InnerExceptions.Single();
                }

                throw;
            }
        }

        public async Task<byte[]> DownloadAsync(
            string identifier, 
            string version, 
            Action<ProgressAmount> onProgress, 
            CancellationToken cancellationToken = default)
        {
            try
            {
                // The identifier and version appear both as folder names and in the file name, and
                // the whole relative path is lower-cased; for example, identifier Foo.Bar and
                // version 1.0.0 give artifacts/modules/foo.bar/1.0.0/foo.bar.1.0.0.imod. Without a
                // leading slash, this path resolves against the directory of the server address's
                // path.
                var fullRequestUri = new Uri(new Uri(_serverAddress), $"artifacts/modules/{identifier}/{version}/{identifier}.{version}.imod".ToLowerInvariant()).AbsoluteUri;
                // Fallback endpoint; it keeps the original letter case of the identifier and
                // version in its query string.
                var legacyUri = new Uri(new Uri(_serverAddress), $"api/modulemanager/DownloadModuleAsBinary?moduleId={identifier}&version={version}").AbsoluteUri;

                // Both download attempts write into this one in-memory stream, which is disposed
                // when the method returns.
                using var destinationStream = new System.IO.MemoryStream();
                bool success = await _moduleServerHelper.PerformWithHealthCheck(_serverAddress,
                    cancellationToken, async innerCancellationToken =>
                    {
                        // The artifact URL is tried first with a warning notice level; the legacy
                        // endpoint is tried, with no notice, only if the first attempt returns
                        // false.
                        if (await _httpClientService.DownloadFileAsync(
                            url: fullRequestUri,
                            destinationStream: destinationStream,
                            onProgress: onProgress,
                            noticeLevel: OutdatedServerNoticeLevel.Warning,
                            isForModules: true,
                            cancellationToken: innerCancellationToken))
                        {
                            return true;
                        }

                        return await _httpClientService.DownloadFileAsync(
                            url: legacyUri,
                            destinationStream: destinationStream,
                            onProgress: onProgress,
                            noticeLevel: OutdatedServerNoticeLevel.None,
                            isForModules: true,
                            cancellationToken: innerCancellationToken);
                    });

                // If both attempts return false, the method returns null instead of throwing.
                if (!success)
                {
                    return null;
                }

                destinationStream.Position = 0;
                // ToArray copies the stream's contents into a new array before the stream is
                // disposed.
                return destinationStream.ToArray();
            }
            catch (AggregateException e)
            {
                if (e.InnerExceptions.Count == 1)
                {
                    throw e.InnerExceptions.Single();
                }

                throw;
            }
        }

        public async Task UploadModuleAsync(UploadModuleCommand dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // Uploads bypass the health-check helper, so no probe can cancel them.
                var fullRequestUri = new Uri(new Uri(_serverAddress), $"api/v2/modules").AbsoluteUri;
                // Only flags that are set become query parameters; for example, Force with an
                // OrganizationId adds force=true and organizationId joined by '&', and with none
                // set no '?' is appended.
                var queryParams = new Dictionary<string, string>();
                if (dto.Force)
                {
                    queryParams.Add("force", "true");
                }

                if (dto.Unlisted)
                {
                    queryParams.Add("unlisted", "true");
                }

                if (dto.OrganizationId != null)
                {
                    queryParams.Add("organizationId", dto.OrganizationId.Value.ToString());
                }

                if (queryParams.Count > 0)
                {
                    fullRequestUri += "?" + string.Join('&', queryParams.Select(x => $"{x.Key}={x.Value}"));
                }

                // The command's stream is sent as the body of a PUT request.
                await _httpClientService.SendStream(fullRequestUri, HttpMethod.Put, dto.Stream, true, cancellationToken);
                
            }
            catch (AggregateException e)
            {
                if (e.InnerExceptions.Count == 1)
                {
                    throw e.InnerExceptions.Single();
                }

                throw;
            }
        }

        /// <summary>
        /// The proxy holds only injected services and does not dispose them, so there is nothing to
        /// release here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
