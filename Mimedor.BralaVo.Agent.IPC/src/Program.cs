/*
 * Entry point that prints its process id, then builds and runs the web host. Configuration
 * includes environment variables, Startup, and the version and secret switches parsed from the
 * same arguments. A failure while building or running is logged as fatal through Serilog before
 * logs are flushed.
 */
using System;
using Mimedor.BralaVo.Agent;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Settings.Configuration;
using System.Diagnostics;
using Mimedor.BralaVo.Agent.IPC.Middleware;

namespace Mimedor.BralaVo.Agent.IPC;

public class Program
{
    public static void Main(string[] args)
    {
        Console.WriteLine($"Process id: {Process.GetCurrentProcess().Id}");
        try
        {
            CreateHostBuilder(args)
                .Build()
                .Run();
        }
        catch (Exception e)
        {
            Log.Fatal(e, "Host terminated unexpectedly");
        }
        finally
        {
            // Runs on normal shutdown and after a fatal error, so buffered log events are written
            // either way.
            Log.CloseAndFlush();
        }
    }

    public static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
            .ConfigureWebHostDefaults(webBuilder =>
            {
                // These steps run while the web host is configured, so the version and secret are
                // set before any request arrives.
                webBuilder
                    .ConfigureAppConfiguration((hostingContext, config) =>
                    {
                        config.AddEnvironmentVariables();
                    })
                    .UseStartup<Startup>()
                    .ConfigureVersion(args)
                    .ConfigureIpcSecurity(args);
            })
            .UseSerilog();
}
