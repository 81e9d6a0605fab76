/*
 * Copies a stream while reporting the running byte count to an IProgress<long>. Reports are
 * throttled to at most one per 200 ms, plus a final one, and a null progress falls back to a plain
 * CopyToAsync.
 */
using System;
using System.Buffers;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Mimedor.BralaVo.Packaging.Services;

public static class StreamExtensions
{
    public static async Task CopyToWithProgressAsync(
        this Stream sourceStream, Stream destinationStream, IProgress<long> progress,
        CancellationToken cancellationToken = default)
    {
        if (progress is null)
        {
            await sourceStream.CopyToAsync(destinationStream, cancellationToken);
            return;
        }

        const int bufferSizeInBytes = 65536;
        var buffer = new byte[bufferSizeInBytes];
        
        var totalReadAmount = 0L;
        var interval = TimeSpan.FromMilliseconds(200);
        var lastUpdate = Stopwatch.GetTimestamp();
        // This converts the interval to Stopwatch ticks. With a frequency of 10,000,000, for
        // example, it is 2,000,000 ticks.
        var ticksPerUpdate = (long)(interval.TotalSeconds * Stopwatch.Frequency);
    
        int readAmount;
        while ((readAmount = await sourceStream.ReadAsync(buffer.AsMemory(start: 0, buffer.Length), cancellationToken)
                       .ConfigureAwait(false)) > 0)
        {
            await destinationStream.WriteAsync(buffer.AsMemory(start: 0, readAmount), cancellationToken).ConfigureAwait(false);
            var totalBytes = Interlocked.Add(ref totalReadAmount, readAmount);
            var now = Stopwatch.GetTimestamp();
            if (now - lastUpdate >= ticksPerUpdate)
            {
                progress?.Report(totalBytes);
                lastUpdate = now;
            }
        }

        // The final report always carries the full total, including 0 for an empty source, so
        // bytes copied after the last throttled report are still reported.
        progress?.Report(Interlocked.Read(ref totalReadAmount));
    }
}
