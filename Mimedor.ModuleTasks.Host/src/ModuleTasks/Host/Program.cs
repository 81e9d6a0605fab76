/*
 * Starts a module task agent from four command-line arguments. It sends Serilog output to the
 * Mimedor sink and builds one messaging client that serves as both of the execution environment's
 * first two arguments. Initialization runs under TaskTracker, and a failure is reported before the
 * environment is disposed. The ready message is then sent. Any exception, including a wrong
 * argument count, becomes a fatal log entry instead of escaping Main.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Mimedor.SoftwareFactory;
using Mimedor.SoftwareFactory.Host.Logging;
using Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;
using Serilog;

namespace Mimedor.ModuleTasks.Host;

public class Program
{
    public static void Main(string[] args)
    {
        // The logger is configured first so that argument errors and startup failures caught at
        // the end still reach the sink.
        Log.Logger = new LoggerConfiguration()
            .WriteTo.MimedorLoggingSink()
            .CreateLogger();


        try
        {
            if (args.Length == 4)
            {
                var i = 0;
                // Arguments are positional: debug flag, port, host, agent id. The flag matches
                // true.ToString() case-insensitively, so "true" or "TRUE" enables debug logging
                // and any other text disables it. A non-numeric port makes int.Parse throw into
                // the outer catch.
                var enableDebugLogging = args[i++];
                var messageBusPort = int.Parse(args[i++], CultureInfo.InvariantCulture);
                var messageBusHost = args[i++];
                var agentId = args[i];

                var client = new MessagingClient(messageBusHost, agentId, messageBusPort);

                using (var executionEnvironment = new ModuleTasksExecutionEnvironment(client, client,
                           enableDebugLogging.Equals(true.ToString(), StringComparison.OrdinalIgnoreCase), false))
                {

                    // A shutdown command only cancels the client's current wait.
                    client.Subscribe<ModuleTaskShutDownCommandMessage>(message =>
                    {
                        client.CancelWait();
                    });

                    // The lambda turns a thrown initialization exception into its return value,
                    // and null means success.
                    var taskTrackerExecutionResult = TaskTracker.StartTask<Exception>("Initializing Module Task Agent", task =>
                    {
                        try
                        {
                            executionEnvironment.Initialize(task);
                        }
                        catch (Exception exception)
                        {
                            return exception;
                        }

                        return null;
                    });

                    if (taskTrackerExecutionResult != null)
                    {
                        client.SendAndWait(new ModuleTaskInitializationFailed()
                        {
                            Exception = taskTrackerExecutionResult.ToString()
                        });
                    }
                }

                // This runs after the environment is disposed, whether or not initialization
                // failed.
                client.SendAndWait(new ModuleTaskAgentReadyMessage());
            }
            else
            {
                throw new Exception(
                    $"Unexpected number of arguments. Expected 4, but got {args.Length}. Arguments:{Environment.NewLine}" +
                    string.Join(Environment.NewLine, args) + Environment.NewLine);
            }
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Exception");
        }
    }
}
