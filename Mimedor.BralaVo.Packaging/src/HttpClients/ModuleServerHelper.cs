/*
 * Runs a module server request and at the same time checks that the server is reachable,
 * cancelling the request through a linked token if the check fails. One Instance per server
 * address is kept for the helper's lifetime and remembers the last failed and last successful
 * check. Calls within 5 seconds of a success skip the HTTP probe, and calls within 30 seconds of a
 * failure are cancelled at once. A semaphore in each instance lets only one check at a time read
 * and write that server's timestamps.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.Utils;
using Logging = Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Packaging.HttpClients
{
    public class ModuleServerHelper : IModuleServerHelper
    {
        /// <summary>
        /// Shared by every Instance for health probes; the 3-second timeout limits how long one
        /// probe can hold a server's semaphore.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
        /// <summary>
        /// Keyed case-insensitively, so addresses that differ only in letter case share one
        /// instance and its history.
        /// </summary>
        private readonly ConcurrentDictionary<string, Instance> _instances = new ConcurrentDictionary<string, Instance>(StringComparer.OrdinalIgnoreCase);

        public async Task<TReturn> PerformWithHealthCheck<TReturn>(string moduleServerAddress, CancellationToken cancellationToken, Func<CancellationToken, Task<TReturn>> @delegate)
        {
            var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The delegate starts before the health check, so the request and the probe run
            // concurrently and the check never delays the request.
            var task = @delegate(linkedTokenSource.Token);
            // The check's task is discarded; cancelling the linked source is how a failure reaches
            // the delegate, and the caller's own token still cancels the delegate through the
            // link.
            _ = _instances.GetOrAdd(moduleServerAddress, _ => new Instance(moduleServerAddress, _httpClient)).DoHealthCheck(linkedTokenSource);
            return await task;
        }

        /// <summary>
        /// Same flow as the generic overload, for delegates that return no value.
        /// </summary>
        public async Task PerformWithHealthCheck(string moduleServerAddress, CancellationToken cancellationToken, Func<CancellationToken, Task> @delegate)
        {
            var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var task = @delegate(linkedTokenSource.Token);
            _ = _instances.GetOrAdd(moduleServerAddress, _ => new Instance(moduleServerAddress, _httpClient)).DoHealthCheck(linkedTokenSource);
            await task;
        }

        private class Instance
        {
            private readonly string _moduleServerAddress;
            private readonly HttpClient _httpClient;
            private readonly SemaphoreSlim _semaphoreSlim;
            private readonly TimeSpan _assumeOfflineFor;
            private readonly TimeSpan _assumeOnlineFor;
            /// <summary>
            /// Both timestamps start at DateTime.MinValue, so the first check for a server always
            /// sends a probe.
            /// </summary>
            private DateTime _lastFailure;
            private DateTime _lastSuccess;

            public Instance(string moduleServerAddress, HttpClient httpClient)
            {
                _moduleServerAddress = moduleServerAddress;
                _httpClient = httpClient;
                _semaphoreSlim = new SemaphoreSlim(1, 1);
                _assumeOfflineFor = TimeSpan.FromSeconds(30);
                _assumeOnlineFor = TimeSpan.FromSeconds(5);
                _lastFailure = DateTime.MinValue;
                _lastSuccess = DateTime.MinValue;
            }

            public async Task DoHealthCheck(CancellationTokenSource cts)
            {
                try
                {
                    await _semaphoreSlim.WaitAsync();

                    // Example: after a failure at time T, every check before T+30s cancels the
                    // request without probing; the log rounds the remaining time to whole seconds.
                    if (_lastFailure.Add(_assumeOfflineFor) > DateTime.Now)
                    {
                        Logging.Log.Warning($"Skipped trying module server {_moduleServerAddress} as it was offline on the previous check, try again in ~{(_lastFailure.Add(_assumeOfflineFor) - DateTime.Now).TotalSeconds:N0}s.");
                        cts.Cancel();
                        return;
                    }

                    // A success within the last 5 seconds lets the request run without a new
                    // probe.
                    if (_lastSuccess.Add(_assumeOnlineFor) > DateTime.Now)
                    {
                        return;
                    }

                    var healthUri = new Uri(new Uri(_moduleServerAddress.TrimEnd('/')), "/api/health/online");
                    var response = await _httpClient.GetAsync(healthUri);
                    // A non-success status cancels the request but leaves _lastFailure unchanged,
                    // so the next call probes again instead of being skipped for 30 seconds.
                    if (response.IsSuccessStatusCode)
                    {
                        _lastSuccess = DateTime.Now;
                        return;
                    }

                    cts.Cancel();
                }
                catch (Exception e)
                {
                    Logging.Log.Warning($"Could not connect to module server {_moduleServerAddress}, ensure you are " +
                                        $"connected to the internet and that the module server is online, the exact " +
                                        $"exception is below:{Environment.NewLine}{Environment.NewLine}{e}");
                    // Only an exception, such as a connection error or the 3-second timeout,
                    // starts the 30-second offline window.
                    _lastFailure = DateTime.Now;
                    cts.Cancel();
                }
                finally
                {
                    // Runs on every path, including the early returns, so later checks for this
                    // server are not blocked.
                    _semaphoreSlim.Release();
                }
            }
        }
    }
}
