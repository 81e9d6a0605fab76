/*
 * Sends the analytics, create-application and open-application calls to the server as JSON POSTs
 * under api/analytics/. Each method resolves its endpoint against a base URI fixed in the
 * constructor and sends the DTO through the injected IHttpClientService, with module URL rewriting
 * off and 404 not mapped to null. A non-success response becomes a
 * WebApiClientServiceProxyRemoteException carrying the status, the reason phrase and the response
 * body. Only OpenApplicationAsync reads a result back. Dispose is empty because the HTTP client
 * belongs to the injected service.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.BralaVo.Packaging.Application.Contracts;
using Mimedor.BralaVo.Packaging.Application.Contracts.ArchitectServer.DTOs.Analytics;

namespace Mimedor.BralaVo.Packaging.HttpClients;

public class AnalyticsManagerWebApiClientProxy : IAnalyticsService, IDisposable
{
    private readonly Uri _baseUri;
    private readonly IHttpClientService _httpClientService;

    public AnalyticsManagerWebApiClientProxy(ApplicationSettings appSettings, IHttpClientService httpClientService)
    {
        _baseUri = new Uri(new Uri(appSettings.ServerAddress), "/api/analytics/");
        _httpClientService = httpClientService;
    }

    public async Task PushSFExecutionStatsAsync(SoftwareFactoryExecutionStatisticsDTO dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var path = "pushsfexecutionstats";
            var fullRequestUri = new Uri(_baseUri, path).AbsoluteUri;

            var response = await _httpClientService.PostAsJsonAsync(fullRequestUri, dto,
                returnNullOnNotFound: false, isForModules: false, cancellationToken: cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                // The body is read with a blocking .Result only to put the server's error text
                // into the message, so a failure while reading it surfaces as an
                // AggregateException.
                throw new WebApiClientServiceProxyRemoteException(
                    response.StatusCode,
                    response.ReasonPhrase,
                    $"Request to {fullRequestUri} failed with status code {(int)response.StatusCode} {response.ReasonPhrase}.\n\n{response.Content.ReadAsStringAsync().Result}");
            }
        }
        catch (AggregateException e)
        {
            // When the aggregate wraps exactly one exception, that exception is rethrown so
            // callers see its own type; with zero or several inner exceptions the aggregate is
            // rethrown unchanged.
            if (e.InnerExceptions.Count == 1)
                throw e.InnerExceptions.Single();

            throw;
        }
    }

    public async Task CreateApplicationAsync(ApplicationCreateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var path = "create-application";
            var fullRequestUri = new Uri(_baseUri, path).AbsoluteUri;

            var response = await _httpClientService.PostAsJsonAsync(fullRequestUri, dto,
                returnNullOnNotFound: false, isForModules: false, cancellationToken: cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                throw new WebApiClientServiceProxyRemoteException(
                    response.StatusCode,
                    response.ReasonPhrase,
                    $"Request to {fullRequestUri} failed with status code {(int)response.StatusCode} {response.ReasonPhrase}.\n\n{response.Content.ReadAsStringAsync().Result}");
            }
        }
        catch (AggregateException e)
        {
            if (e.InnerExceptions.Count == 1)
                throw e.InnerExceptions.Single();

            throw;
        }
    }

    public async Task<ApplicationOpenResponseDto> OpenApplicationAsync(ApplicationOpenDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var path = "open-application";
            var fullRequestUri = new Uri(_baseUri, path).AbsoluteUri;

            var response = await _httpClientService.PostAsJsonAsync(fullRequestUri, dto,
                returnNullOnNotFound: false, isForModules: false, cancellationToken: cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                throw new WebApiClientServiceProxyRemoteException(
                    response.StatusCode,
                    response.ReasonPhrase,
                    $"Request to {fullRequestUri} failed with status code {(int)response.StatusCode} {response.ReasonPhrase}.\n\n{response.Content.ReadAsStringAsync().Result}");
            }

            // Deserialization runs only after the status check, so an error body is never parsed
            // as ApplicationOpenResponseDto.
            return await response.Content.ReadAsAsync<ApplicationOpenResponseDto>();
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
