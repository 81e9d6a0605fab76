/*
 * Runs one configured services manager and turns any failure into an unsuccessful completion
 * message to the host. A HandledException only marks the run as failed, a FriendlyException also
 * forwards its message and stack trace to the host, and other exceptions are logged. Dispose
 * releases the services manager but leaves the host client alone.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using Mimedor.Exceptions;
using Mimedor.BralaVo.Common.Exceptions;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory
{
    public class SoftwareFactoryExecutionTask : IDisposable
    {
        private readonly SoftwareFactoryServicesManager _config;
        private readonly IMessagingClient _host;

        public SoftwareFactoryExecutionTask(SoftwareFactoryServicesManager config, IMessagingClient host)
        {
            _config = config;
            _host = host;
        }

        /// <summary>
        /// Failures are reported to the host as an unsuccessful completion. A successful run sends
        /// no completion message from here.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken = default)
        {
            // The elapsed time is only reported when the run fails.
            var timer = Stopwatch.StartNew();
            var exceptionThrown = false;
            try
            {
                await _config.RunAsync(cancellationToken);
            }
            catch (HandledException)
            {
                exceptionThrown = true;
            }
            catch (FriendlyException ex)
            {
                exceptionThrown = true;
                _host.Send(new FriendlyErrorMessage(ex.Message, ex.StackTrace));
            }
            catch (Exception ex) when (ex is not FatalException)
            {
                exceptionThrown = true;
                Log.Failure(ex);
            }
            timer.Stop();
            if (exceptionThrown)
            {
                Log.Failure($"Execution interrupted : {timer.Elapsed}");
                _host.Send(new FactoryExecutionCompletedMessage
                {
                    IsSuccessful = false
                });
            }
        }

        public void Dispose()
        {
            // The host client is shared and is disposed by the execution environment instead.
            _config?.Dispose();
        }
    }
}
