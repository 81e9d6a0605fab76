/*
 * HTTP operations that work on full request URIs: posting JSON, sending a stream with any method,
 * GET, and streaming a download into a destination stream. The isForModules switch marks calls
 * aimed at module servers.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Packaging.Application.Contracts;

namespace Mimedor.BralaVo.Packaging.HttpClients
{
    public interface IHttpClientService
    {
        /// <summary>
        /// With returnNullOnNotFound set, a not-found response is signalled by a null result rather
        /// than a response object.
        /// </summary>
        Task<HttpResponseMessage> PostAsJsonAsync<T>(string fullRequestUri, T value, bool returnNullOnNotFound = false, bool isForModules = false, CancellationToken cancellationToken = default);
        Task<HttpResponseMessage> SendStream(string fullRequestUri, HttpMethod method, Stream stream, bool isForModules = false, CancellationToken cancellationToken = default);
        Task<HttpResponseMessage> GetAsync(string fullRequestUri, bool returnNullOnNotFound, bool isForModules = false, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns a success flag rather than a response. noticeLevel is passed in alongside the
        /// progress callback.
        /// </summary>
        Task<bool> DownloadFileAsync(string url, Stream destinationStream, System.Action<ProgressAmount> onProgress, OutdatedServerNoticeLevel noticeLevel, bool isForModules = false, CancellationToken cancellationToken = default);
    }
}
