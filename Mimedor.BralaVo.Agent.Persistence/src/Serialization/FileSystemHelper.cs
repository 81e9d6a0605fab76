/*
 * Retries a file system operation after any exception, sleeping for doubling intervals until the
 * summed waits pass a time limit, and then rethrows the last exception.
 */
using System;
using System.Threading;
using Mimedor.Utils.Logging;

namespace Mimedor.BralaVo.Agent.Persistence.Serialization
{
    internal static class FileSystemHelper
    {
        private static readonly double MaxAllowedTotalMs = TimeSpan.FromSeconds(3).TotalMilliseconds;

        public static T WithRetries<T>(Func<T> func, TimeSpan? maxAllowedTotal = default)
        {
            // Only sleep time is counted, not the time spent inside func. With the default 3000
            // ms, waits of 50, 100, 200, 400, 800 and 1600 ms reach 3150, so the seventh failure
            // is rethrown; a zero limit still allows one retry after 50 ms.
            var totalElapsed = 0;
            var retryWaitMs = 50;
            var totalMillisecsConfigured = maxAllowedTotal.HasValue
                    ? maxAllowedTotal.Value.TotalMilliseconds
                    : MaxAllowedTotalMs;

            while (true)
            {
                try
                {
                    return func();
                }
                catch (Exception ex)
                {
                    if (totalElapsed > totalMillisecsConfigured)
                    {
                        Log.Failure($"Not retrying further as maximum total allowed time of {totalMillisecsConfigured:g} exceeded.");
                        throw;
                    }
                    Log.Debug($"Exception occurred during attempted file system operation system operation, " +
                        $"will retry in {retryWaitMs}ms, the exception thrown was: " + Environment.NewLine + Environment.NewLine + ex);
                    Thread.Sleep(retryWaitMs);
                    totalElapsed += retryWaitMs;
                    retryWaitMs *= 2;
                }
            }
        }

        public static void WithRetries(Action action, TimeSpan? maxAllowedTotal = default)
        {
            // Wraps the action in a function that returns a dummy value so it can reuse the same
            // retry loop.
            WithRetries(() =>
            {
                action.Invoke();
                return 0;
            }, maxAllowedTotal);
        }
    }
}
