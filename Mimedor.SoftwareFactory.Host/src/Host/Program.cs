/*
 * Starts the software factory in one of two modes, chosen by the number of arguments. With none,
 * it makes one interactive console run. With four, it runs as a child of a parent process: it
 * talks to the parent over a messaging client and starts a first run. Cancel and restart messages
 * from the parent then stop or replace that run, one handler at a time. Any exception reaching
 * Main is logged as fatal.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.SoftwareFactory.Engine.ChangeManagement;
using Mimedor.SoftwareFactory.Host.Logging;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.SoftwareFactory.Tracing;
using Serilog;

namespace Mimedor.SoftwareFactory.Host;

public class Program
{
    public static async Task Main(string[] args)
    {
        // The logger is configured first, so every later Serilog call, including the Log.Fatal in
        // the catch, goes through the sink.
        Log.Logger = new LoggerConfiguration()
            .WriteTo.MimedorLoggingSink()
            .CreateLogger();

        try
        {
            switch (args.Length)
            {
                case 0:
                    {
                        using var factory = new SoftwareFactoryExecutionEnvironment<InteractiveConsoleChangeManager>(new ConsoleHost(), new Tracer(), false, true);
                        // A failed setup has already reported its failed completion: no run starts.
                        if (FactoryContext.Instance == null)
                        {
                            break;
                        }

                        SoftwareFactoryExecutionTask sfTask = factory.CreateSoftwareFactoryTask();
                        var cts = new CancellationTokenSource();
                        // After StartAsync returns, the program waits for a line of input before
                        // the using disposes the environment.
                        await sfTask.StartAsync(cts.Token);
                        Console.ReadLine();
                        break;
                    }

                case 4:
                    {
                        int index = 0;

                        // An unparsable first argument becomes false instead of failing. For
                        // example, "True" parses as true, but "yes" gives false.
                        if (!bool.TryParse(args[index++], out bool attachDebugger))
                        {
                            attachDebugger = false;
                        }

                        // An invalid parent id throws, and the outer catch logs it as fatal.
                        if (!int.TryParse(
                                args[index++],
                                NumberStyles.Integer,
                                CultureInfo.InvariantCulture,
                                out int parentPid))
                        {
                            throw new ArgumentException("parentPid must be an integer.");
                        }

                        // The argument order is: debugger flag, parent id, sender remote id,
                        // receiver remote id.
                        string hostSenderRemoteId = args[index++];
                        string hostReceiveRemoteId = args[index];

                        // A single client serves as both the messaging host and the tracer for the
                        // environment.
                        MessagingClient hostAndTracing = new MessagingClient(hostSenderRemoteId, hostReceiveRemoteId, parentPid);

                        // Disposed when the setup fails (as after a refused licence), which writes
                        // the client's queued messages before the process ends.
                        using var factory = new SoftwareFactoryExecutionEnvironment<InteractiveElectronChangeManager>(
                            hostAndTracing,
                            hostAndTracing,
                            attachDebugger,
                            false);

                        // A failed setup has already reported why and its failed completion: no
                        // run starts, and the host ends.
                        if (FactoryContext.Instance == null)
                        {
                            break;
                        }

                        var cts = new CancellationTokenSource();
                        Task currentTask = null;
                        // Lets only one cancel or restart handler run at a time, so cts and
                        // currentTask are never swapped by two handlers at once.
                        var gate = new SemaphoreSlim(1, 1);

                        // Cancel only stops the current run; no new run starts until a restart
                        // message arrives.
                        hostAndTracing.Subscribe<CancelProcessMessage>(async _ =>
                        {
                            await gate.WaitAsync().ConfigureAwait(false);
                            try
                            {
                                await CancelAndAwaitCurrentAsync().ConfigureAwait(false);
                            }
                            finally
                            {
                                gate.Release();
                            }
                        });

                        hostAndTracing.Subscribe<RestartProcessMessage>(async message =>
                        {
                            await gate.WaitAsync().ConfigureAwait(false);
                            try
                            {
                                await CancelAndAwaitCurrentAsync().ConfigureAwait(false);

                                if (message.AttachDebugger && !Debugger.IsAttached)
                                {
                                    // Blocks until the parent replies, giving it the chance to
                                    // attach a debugger before the new run starts.
                                    hostAndTracing.SendAndWait(PromptAttachDebuggerMessage.Create(Process.GetCurrentProcess().ProcessName, Process.GetCurrentProcess().Id));
                                }

                                // A fresh source is needed because CancelAndAwaitCurrentAsync has
                                // disposed the previous one.
                                cts = new CancellationTokenSource();
                                // Awaiting the outer task yields the task of the run itself, which
                                // becomes the one later cancels wait on.
                                Task nextTask = await StartNewAsync(cts.Token).ConfigureAwait(false);
                                currentTask = nextTask;
                            }
                            finally
                            {
                                gate.Release();
                            }
                        });

                        // Returns the task of the run started on the thread pool, not a task that
                        // waits for the run to finish.
                        async Task<Task> StartNewAsync(CancellationToken token)
                        {
                            SoftwareFactoryExecutionTask sfTask = factory.CreateSoftwareFactoryTask();
                            
                            // Run on the thread pool
                            var t = Task.Run(() => sfTask.StartAsync(token));
                            // The continuation has no options, so the run's task object is
                            // disposed whether the run completes, faults or is cancelled.
                            t.ContinueWith(_ => sfTask.Dispose(), TaskScheduler.Default);
                            return t;
                        }

                        async Task CancelAndAwaitCurrentAsync()
                        {
                            // Nothing to do when no run is recorded, for example after an earlier
                            // cancel has already cleared it.
                            if (currentTask == null) return;

                            var oldCts = cts;
                            try
                            {
                                // The token is cancelled before CancelWait, so a run woken from a
                                // pending request already sees cancellation.
                                oldCts.Cancel();

                                // Unblock any pending requests waiting for a response
                                hostAndTracing.CancelWait();
                                
                                // Wait for the current run to either cancel or finish
                                try
                                {
                                    // Awaiting rethrows whatever ended the run, which is sorted
                                    // out by the two catches below.
                                    await currentTask.ConfigureAwait(false);
                                }
                                catch (OperationCanceledException)
                                {
                                    // Expected during cooperative cancellation
                                }
                                catch (Exception ex)
                                {
                                    // Other failures are logged rather than rethrown, so a restart
                                    // can still start a new run.
                                    Log.Error(ex, "Previous run ended with an error");
                                }
                            }
                            finally
                            {
                                // Runs even if awaiting failed. Clearing currentTask makes a
                                // repeated cancel a no-op.
                                oldCts.Dispose();
                                currentTask = null;
                            }
                        }

                        // Start first run
                        currentTask = await StartNewAsync(cts.Token).ConfigureAwait(false);

                        // The process stays alive while message handlers drive restarts. It ends
                        // on ExitProcessMessage, or when the parent or its pipe goes away, and does
                        // not depend on the standard input it inherited.
                        await Task.Delay(Timeout.Infinite).ConfigureAwait(false);
                        break;
                    }

                default:
                    // Any other count, such as 2, throws here; the outer catch logs it with the
                    // arguments listed.
                    throw new Exception($"Unexpected number of arguments. Expected 4, but got {args.Length}. Arguments:{Environment.NewLine}{string.Join(Environment.NewLine, args)}{Environment.NewLine}");
            }
        }
        catch (Exception e)
        {
            // Every exception ends as a fatal log entry, and Main then returns normally rather
            // than crashing.
            Log.Fatal(e, "Exception");
        }
    }
}
