/*
 * Wraps one shared HttpClient for JSON POSTs, GETs, stream uploads and file downloads, and every
 * one of them passes through GetResponseOrNullOnNotFound. Each public method hands that helper a
 * delegate that builds a fresh request for a given URL, so the helper can send it again after a
 * manual 302 redirect. Before sending, module requests have their host rewritten. Afterwards the
 * helper turns the status into a result: it returns the response on success, throws on 401, may
 * return null on 404 or 500, and checks the X-Api-Version header to report an outdated server.
 * Construction is allowed once per process.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Services;
using Mimedor.Utils.Logging;
using NuGet.Versioning;

namespace Mimedor.BralaVo.Packaging.HttpClients;

public class HttpClientService : IHttpClientService
{
    /// <summary>
    /// The lock and the static flag make a second construction throw, even after the first instance
    /// is gone, so every consumer must share the single instance.
    /// </summary>
    private static readonly Lock LockObject = new();
    private static bool _instantiated;
    /// <summary>
    /// Servers whose X-Api-Version values are all below this, or cannot be parsed, are reported as
    /// outdated.
    /// </summary>
    private static readonly NuGetVersion MinRequiredApiVersion = NuGetVersion.Parse("2.0");
    private readonly HttpClient _httpClient;
    private readonly IHttpProxyInterceptor[] _proxyInterceptors;

    /// <summary>
    /// These are the rewrite targets used only for requests with isForModules set.
    /// </summary>
    private const string ModuleServerBaseUri = "https://modules.vendor.example";
    private const string ArtifactsBaseUri = "https://artifacts.vendor.example";

    public HttpClientService(IHttpProxyInterceptor[] proxyInterceptorsProvider)
    {
        lock (LockObject)
        {
            if (_instantiated)
            {
                throw new Exception("This service is designed to run as a singleton and has already been instantiated.");
            }

            // A missing or blank setting keeps 240 seconds, "60" gives 60 seconds, and a
            // non-integer such as "1m" throws at startup.
            var timeoutSeconds = 240;
            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["HttpClient.Timeout.Seconds"]) &&
                !int.TryParse(ConfigurationManager.AppSettings["HttpClient.Timeout.Seconds"], out timeoutSeconds))
            {
                throw new Exception("Could not parse 'HttpClient.Timeout.Seconds' setting in config file as int.");
            }

            _proxyInterceptors = proxyInterceptorsProvider;
            var httpClientHandler = new HttpClientHandler()
            {
                // Redirects (302 Found) are handled manually in GetResponseOrNullOnNotFound.
                AllowAutoRedirect = false
            };
            _httpClient = new HttpClient(httpClientHandler)
            {
                Timeout = TimeSpan.FromSeconds(timeoutSeconds)
            };

            _instantiated = true;
        }
    }

    public async Task<HttpResponseMessage> PostAsJsonAsync<T>(string fullRequestUri, T value,
        bool returnNullOnNotFound, bool isForModules, CancellationToken cancellationToken)
    {
        return await GetResponseOrNullOnNotFound(
            requestUri =>
            {
                // A new HttpRequestMessage is created on every call because HttpClient refuses to
                // send the same message twice, and the redirect path invokes this delegate again.
                var request = new HttpRequestMessage(HttpMethod.Post, requestUri)
                {
                    Content = new ObjectContent<T>(value, new JsonMediaTypeFormatter(), (string)null)
                };

                // The Accept header is set to JSON only inside the interceptor loop and is reset
                // before each interceptor, so each one sees just that value. With an empty
                // interceptor array the request carries no Accept header.
                foreach (var interceptor in _proxyInterceptors)
                {
                    request.Headers.Accept.Clear();
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    interceptor.BeforeRequest(request);
                }

                return _httpClient.SendAsync(request, cancellationToken);
            },
            isForModules: isForModules,
            returnNullOnNotFound, fullRequestUri, HttpMethod.Post, OutdatedServerNoticeLevel.Error);
    }

    public async Task<HttpResponseMessage> SendStream(string fullRequestUri, HttpMethod method, Stream stream, bool isForModules, CancellationToken cancellationToken)
    {
        // The position is captured once, before the first send, so the redirected send can rewind
        // to where the caller left the stream.
        var startPosition = stream.CanSeek ? stream.Position : 0;
        return await GetResponseOrNullOnNotFound(
            requestUri =>
            {
                // The same stream is wrapped again on a redirect; a seekable stream is rewound first,
                // while a non-seekable one may upload nothing on the second send.
                if (stream.CanSeek)
                {
                    stream.Position = startPosition;
                }
                var request = new HttpRequestMessage(method, requestUri)
                {
                    Content = new StreamContent(stream)
                };
                // No Accept header is set here. Interceptors still run, so they can add
                // authentication or proxy headers.
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                
                foreach (var interceptor in _proxyInterceptors)
                {
                    interceptor.BeforeRequest(request);
                }

                return _httpClient.SendAsync(request, cancellationToken);
            },
            isForModules,
            returnNullOnNotFound: false, fullRequestUri, method, OutdatedServerNoticeLevel.Error);  
    }

    public async Task<HttpResponseMessage?> GetAsync(string fullRequestUri, bool returnNullOnNotFound, bool isForModules,
        CancellationToken cancellationToken)
    {
        return await GetResponseOrNullOnNotFound(
            requestUrl =>
            {
                var request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
                foreach (var interceptor in _proxyInterceptors)
                {
                    request.Headers.Accept.Clear();
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    interceptor.BeforeRequest(request);    
                }

                return _httpClient.SendAsync(request, cancellationToken);
            },
            isForModules, returnNullOnNotFound, fullRequestUri, HttpMethod.Get, OutdatedServerNoticeLevel.Error);
    }

    public async Task<bool> DownloadFileAsync(string url,
        Stream destinationStream,
        Action<ProgressAmount>? onProgress,
        OutdatedServerNoticeLevel noticeLevel,
        bool isForModules,
        CancellationToken cancellationToken)
    {
        // The interceptors are not applied here, and returnNullOnNotFound is always true, so a 404
        // or 500 makes this method return false. ResponseHeadersRead returns as soon as the
        // headers arrive, so the body streams instead of being buffered by HttpClient.
        var response = await GetResponseOrNullOnNotFound(
            requestUrl => _httpClient.GetAsync(requestUrl,
                HttpCompletionOption.ResponseHeadersRead,
                cancellationToken),
            isForModules: isForModules,
            returnNullOnNotFound: true,
            requestUri: _httpClient.BaseAddress != null
                ? new Uri(_httpClient.BaseAddress, url).ToString()
                : url,
            httpMethod: HttpMethod.Get,
            noticeLevel: noticeLevel);

        if (response == null)
        {
            return false;
        }

        // This is -1 when the server sends no Content-Length. Progress then arrives as, for
        // example, (1048576, -1), and callers must treat the total as unknown.
        var total = response.Content.Headers.ContentLength.GetValueOrDefault(-1);
        await using var sourceStream = await response.Content.ReadAsStreamAsync(cancellationToken);
        var sw = Stopwatch.StartNew();
        await sourceStream.CopyToWithProgressAsync(destinationStream,
            new Progress<long>(done => { onProgress?.Invoke(new ProgressAmount(done, total)); }),
            cancellationToken);
        Log.Info($"Downloading body took {sw.ElapsedMilliseconds:N0}ms");
        return true;
    }

    private static async Task<HttpResponseMessage?> GetResponseOrNullOnNotFound(
        Func<string, Task<HttpResponseMessage>> performRequest,
        bool isForModules,
        bool returnNullOnNotFound,
        string requestUri,
        HttpMethod httpMethod,
        OutdatedServerNoticeLevel noticeLevel)
    {
        // This wraps every send, including a redirected one, to log the method, URL, status and
        // elapsed time.
        async Task<HttpResponseMessage> PerformRequest(string url)
        {
            var sw = Stopwatch.StartNew();
            var response = await performRequest(url);
            sw.Stop();
            Log.Info($"{httpMethod} {url} responded with {response.StatusCode} ({(int)response.StatusCode}) after {sw.ElapsedMilliseconds:N0}ms");
            return response;
        }
        
        // The artifacts prefix is checked first because it also starts with the general host
        // prefix. In the other order, artifact URLs would be sent to the module server instead.
        if (isForModules)
        {
            // ModuleServerBaseUri and ArtifactsBaseUri are mutually exclusive, only one of the two should return a not null value
            string? newUrl = null;
            if (requestUri.StartsWith("https://vendor.example/artifacts"))
            { 
                newUrl = requestUri.Replace("https://vendor.example/artifacts", ArtifactsBaseUri);
            }
            else if (requestUri.StartsWith("https://vendor.example"))
            {
                newUrl = requestUri.Replace("https://vendor.example", ModuleServerBaseUri);
            }
            if (newUrl != null)
            {
                Log.Info("Changing request URI from " + requestUri + " to " + newUrl);
                requestUri = newUrl;
            }
        }

        var response = await PerformRequest(requestUri);
        // Only one 302 with a Location header is followed. A second redirect, or a 302 without
        // Location, is not a success and falls through to the error handling below.
        if (response.StatusCode == HttpStatusCode.Found &&
            response.Headers.Location is { })
        {
            var redirectLocation = response.Headers.Location.AbsoluteUri;
            Log.Info($"Performing redirect request to {redirectLocation}");
            response = await PerformRequest(redirectLocation);
        }

        // From here on, the requestUri in messages is the rewritten URI sent first, not the
        // redirect target.
        if (response.IsSuccessStatusCode)
        {
            return response;
        }

        switch (response.StatusCode)
        {
            // A 401 throws a plain Exception, not WebApiClientServiceProxyRemoteException,
            // whatever the value of returnNullOnNotFound.
            case HttpStatusCode.Unauthorized:
                throw new Exception($"Request to {requestUri} failed with response code {(int)HttpStatusCode.Unauthorized} ({HttpStatusCode.Unauthorized})");
            case HttpStatusCode.NotFound when returnNullOnNotFound:
                return null;
        }

        // Responses whose Server header names this CDN skip the version check, because the error
        // may come from the CDN rather than from the module server.
        var isCFRequest = response.Headers.Server.Select(x => x.Product?.Name).Contains("CloudFlare", StringComparer.OrdinalIgnoreCase);
        // A missing header, or values such as "1.9" or "abc", mark the server as outdated. At
        // least one value parsing to 2.0 or higher, such as "2.1", lets the failure continue to
        // the checks below.
        if (!isCFRequest && 
            (!response.Headers.TryGetValues("X-Api-Version", out var headerValues) ||
            headerValues.All(x =>  !NuGetVersion.TryParse(x, out var apiVersion) || apiVersion < MinRequiredApiVersion)))
        {
            // Check for version of server
            var baseAddress = new Uri(requestUri).GetLeftPart(UriPartial.Authority);
            var noticeMessage = $"The version of the module server at {baseAddress} for your organization is " +
                                $"not recent enough for this version of Mimedor Architect. Please contact the " +
                                $"person within your organization responsible for managing it to have it " +
                                $"updated to the latest released docker image. Otherwise reach out to Mimedor " +
                                "Architect Support at https://support.vendor.example.";
            // With None or Warning an outdated server yields null, which callers of
            // DownloadFileAsync see as false. Error logs the notice and throws. Every public
            // method except DownloadFileAsync passes Error.
            switch (noticeLevel)
            {
                case OutdatedServerNoticeLevel.None:
                    return null;
                case OutdatedServerNoticeLevel.Warning:
                    Log.Warning(noticeMessage);
                    return null;
                case OutdatedServerNoticeLevel.Error:
                    Log.Failure(noticeMessage);
                    throw new Exception(noticeMessage);
                default:
                    throw new ArgumentOutOfRangeException(nameof(noticeLevel), noticeLevel, null);
            }
        }

        // With returnNullOnNotFound set, a 500 is treated like a 404 and yields null, but only
        // after the server has passed the version check above.
        if (response.StatusCode == HttpStatusCode.InternalServerError && returnNullOnNotFound)
        {
            Log.Debug($"Request to \"{requestUri}\" returned {(int)response.StatusCode} ({response.StatusCode}), treating as {(int)HttpStatusCode.NotFound} ({HttpStatusCode.NotFound})");
            return null;
        }

        // Any other failure throws with the status, the reason phrase and the response body. The
        // body is read with a blocking .Result, so a read failure arrives wrapped in an
        // AggregateException.
        throw new WebApiClientServiceProxyRemoteException(
            response.StatusCode,
            response.ReasonPhrase,
            $"Request to \"{requestUri}\" failed with status code {(int)response.StatusCode} {response.ReasonPhrase}.\n\n{response.Content.ReadAsStringAsync().Result}");
    }
}
