using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Mimedor.BralaVo.Agent.IPC;
using Mimedor.BralaVo.Agent.IPC.Middleware;
using Xunit;

namespace Mimedor.Agent.Tests;

/// <summary>
/// One agent for every agent test: the real host, controller and Unity container, in process. The
/// agent keeps process-wide state (operation context, client version, publisher), so the agent tests
/// share one collection and run one after another.
/// </summary>
public class AgentFixture : WebApplicationFactory<Program>
{
    public const string Secret = "job-secret";

    private Process _standIn;

    /// <summary>
    /// The lines the server stand-in logs: one per request, with the Authorization it brought.
    /// </summary>
    public ConcurrentQueue<string> StandInLog { get; } = new();

    /// <summary>
    /// The stand-in's address, and the folder it serves (read again on every request).
    /// </summary>
    public string StandInAddress { get; private set; }
    public string StandInFolder { get; private set; }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.ConfigureIpcSecurity(["--mimedor-ipc-secret", Secret]);
        var address = StartStandIn();
        builder.ConfigureAppConfiguration(x => x.AddInMemoryCollection([new("ApplicationSettings:ServerAddress", address)]));
        // The user's settings (ApplicationData) go to a folder of the tests, not the user's own.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
    }

    /// <summary>
    /// Starts stubs/RepositoryServer on a free port over a copy of tests/ServerData (both copied
    /// beside the tests), and gives its address once it answers.
    /// </summary>
    private string StartStandIn()
    {
        var folder = StandInFolder = Directory.CreateTempSubdirectory().FullName;
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "ServerData")))
        {
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var address = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        _standIn = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "RepositoryServer.dll"), "--urls", address, "--folder", folder])
            { RedirectStandardOutput = true, WorkingDirectory = folder });
        _standIn!.OutputDataReceived += (_, e) => StandInLog.Enqueue(e.Data);
        _standIn.BeginOutputReadLine();
        using var client = new HttpClient();
        for (var tries = 0; ; tries++)
        {
            try
            {
                client.GetAsync(address + "api/health/online").Result.EnsureSuccessStatusCode();
                return StandInAddress = address;
            }
            catch (Exception) when (tries < 300)
            {
                Thread.Sleep(100);
            }
        }
    }

    public override async ValueTask DisposeAsync()
    {
        _standIn?.Kill(true);
        await base.DisposeAsync();
    }

    /// <summary>
    /// Calls a method of a proxy, each parameter sent as its own JSON string, the headers in the
    /// body as the front end sends them.
    /// </summary>
    public async Task<HttpResponseMessage> Invoke(string proxy, string methodName, object[] parameters,
        IDictionary<string, string> headers = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "api/ipc/invoke")
        {
            Content = JsonContent.Create(new
            {
                headers = (headers ?? new Dictionary<string, string>()).Select(x => new { name = x.Key, value = x.Value }).ToArray(),
                typeName = $"Mimedor.BralaVo.Agent.{proxy}",
                methodName,
                methodParameters = parameters.Select(x => JsonSerializer.Serialize(x)).ToArray()
            })
        };
        request.Headers.Add("Mimedor-IPC-Secret", Secret);
        return await CreateClient().SendAsync(request);
    }

    /// <summary>
    /// Invokes and returns the parsed JSON answer, failing on any status but 200.
    /// </summary>
    public async Task<JsonElement> Call(string proxy, string methodName, object[] parameters,
        IDictionary<string, string> headers = null)
    {
        var response = await Invoke(proxy, methodName, parameters, headers);
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{methodName}: {(int)response.StatusCode} {text}");
        return JsonDocument.Parse(text).RootElement;
    }

    /// <summary>
    /// A client of the event hub over the test server's WebSockets, as the front end connects.
    /// </summary>
    public async Task<HubConnection> ConnectHub()
    {
        var connection = new HubConnectionBuilder()
            .WithUrl(new Uri(Server.BaseAddress, $"hubs/ipc-event-aggregator?mimedorIpcSecret={Secret}"), options =>
            {
                options.Transports = HttpTransportType.WebSockets;
                options.SkipNegotiation = true;
                options.WebSocketFactory = async (context, cancellationToken) =>
                    await Server.CreateWebSocketClient().ConnectAsync(context.Uri, cancellationToken);
            })
            .Build();
        await connection.StartAsync();
        return connection;
    }

    /// <summary>
    /// The body headers that name the current solution and, where given, application.
    /// </summary>
    public static Dictionary<string, string> Context(string solutionPath, string applicationId = null)
    {
        var headers = new Dictionary<string, string> { ["X-Mimedor-Architect-Solution-Path"] = solutionPath };
        if (applicationId != null)
        {
            headers["X-Mimedor-Architect-Application-Id"] = applicationId;
        }
        return headers;
    }

    /// <summary>
    /// Writes a file, making its folder first.
    /// </summary>
    public static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }
}

[CollectionDefinition("Agent")]
public class AgentCollection : ICollectionFixture<AgentFixture>
{
}
