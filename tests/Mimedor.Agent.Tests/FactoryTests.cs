using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Mimedor.BralaVo.Common;
using Xunit;

namespace Mimedor.Agent.Tests;

/// <summary>
/// The software factory, module tasks and module migrations run through the agent, which starts
/// their host processes. The module is tests/Test.Factory.Module (an echo task, a task that writes
/// a file, a migration at 1.1.0 and on-install and on-uninstall migrations), packed as 1.0.0 and
/// 1.1.0 into a folder repository of the solution.
/// </summary>
[Collection("Agent")]
public class FactoryTests : IDisposable
{
    private const string Factory = "SoftwareFactoryServiceNodeIpcProxy";
    private const string Tasks = "ModuleTaskServiceNodeIpcProxy";
    private const string Packages = "LocalPackageManagerServiceNodeIpcProxy";
    private const string AppId = "0b7c55a4-6a4e-4d3c-9d3e-6d2f1c9b1a01";

    /// <summary>
    /// A well-formed token with every claim a run needs, not signed by the licence's key.
    /// </summary>
    private const string Token = "eyJhbGciOiJIUzI1NiIsInR5cCI6IkpXVCJ9.eyJwZXJtaXNzaW9ucyI6ImNhblJ1blNvZnR3YXJlRmFjdG9yeSIsImxpY2Vuc2VEZXNjcmlwdGlvbiI6IlRlc3QiLCJsaWNlbnNlT3V0cHV0Qnl0ZUxpbWl0IjoiLTEiLCJleHAiOjQxMDI0NDQ4MDB9.bm90LXNpZ25lZC1ieS10aGUtbGljZW5jZS1rZXk";
    private static readonly object AllAssets = new
    {
        EnableFactoryExtensions = true, InstallDesigners = true, InstallTemplateOutputs = true, InstallDesignerMetadata = true, InstallApplicationSettings = true
    };
    private readonly AgentFixture _agent;
    private readonly string _root = Directory.CreateTempSubdirectory("mimedor-factory-").FullName.Replace('\\', '/');
    private readonly Dictionary<string, string> _context;
    private readonly ConcurrentQueue<(string Id, JsonElement Payload)> _events = new();
    private HubConnection _hub;

    public FactoryTests(AgentFixture agent)
    {
        _agent = agent;
        // The front end starts the agent with --client-version.
        ClientVersion.SetVersion("4.5.0");
        foreach (var version in new[] { "1.0.0", "1.0.5", "1.1.0" })
        {
            using var zip = ZipFile.Open(Path.Combine(Directory.CreateDirectory(Repo).FullName, $"Test.Factory.{version}.imod"), ZipArchiveMode.Create);
            zip.CreateEntryFromFile(Path.Combine(AppContext.BaseDirectory, "Test.Factory.dll"), "lib/Test.Factory.dll");
            using var spec = new StreamWriter(zip.CreateEntry("Test.Factory.imodspec").Open());
            spec.Write($"<package><id>Test.Factory</id><version>{version}</version><files><file src=\"lib/Test.Factory.dll\" /></files></package>");
        }
        _context = AgentFixture.Context(Sln, AppId);
    }

    private string Sln => $"{_root}/Sln.isln";
    private string App => $"{_root}/App";
    private string Repo => $"{_root}/repo";

    public void Dispose()
    {
        _hub?.DisposeAsync().AsTask().Wait();
        try { Directory.Delete(_root, true); } catch (IOException) { }
    }

    /// <summary>
    /// Each run's host reports why, then one failed completion, and ends (its shutdown is the last
    /// event); a run of the same task again (restarted in place from Mimedor.Common 3.9.1) starts a
    /// new host.
    /// </summary>
    [Fact]
    public async Task A_software_factory_run_ends_refused_by_the_licence_check_with_its_message_then_one_failed_completion_each_time()
    {
        await Solution("<module moduleId=\"Mimedor.Common\" version=\"3.9.1\" />");
        await Listen("run");

        foreach (var run in new[] { 1, 2 })
        {
            await _agent.Call(Factory, "Run", ["run", Token, Sln, AppId, false], _context);
            await Next("SoftwareFactoryShutDownCompletedMessage");

            var completions = _taken.Where(x => x.Id == "SoftwareFactoryExecutionCompletedMessage").Select(x => x.Payload.GetProperty("isSuccessful").GetBoolean());
            Assert.Equal(Enumerable.Repeat(false, run), completions);
            Assert.DoesNotContain(_taken, x => x.Id == "SoftwareFactoryExecutionStartedMessage");
            Assert.Equal(run, Logged().Count(x => x.StartsWith("System.Exception: Could not validate license information.")));
            Assert.DoesNotContain(Logged(), x => x.Contains("exited unexpectedly"));
        }
    }

    /// <summary>
    /// From Mimedor.Common 3.9.1-pre.0 cancel and restart are sent to the host (here still waiting
    /// for the debugger prompt, so it answers that it has no handler yet); below that, restart shuts
    /// the run down and runs it again.
    /// </summary>
    [Fact]
    public async Task Cancel_and_restart_go_to_the_host_from_Mimedor_Common_3_9_1_and_otherwise_restart_runs_anew()
    {
        await Solution("<module moduleId=\"Mimedor.Common\" version=\"3.9.1\" />");
        await Listen("run");
        await _agent.Call(Factory, "Run", ["run", Token, Sln, AppId, true], _context);
        await Next("SoftwareFactoryPromptAttachDebugger");

        await _agent.Call(Factory, "Cancel", ["run"], _context);
        await _agent.Call(Factory, "Restart", ["run", Token, false], _context);
        Assert.EndsWith("CancelProcessMessage", (await Next("SoftwareFactoryErrorMessage")).GetProperty("message").GetString());
        Assert.EndsWith("RestartProcessMessage", (await Next("SoftwareFactoryErrorMessage")).GetProperty("message").GetString());

        await Publish("AcknowledgePromptAttachDebugger", new { contextId = "run" });
        Assert.False((await Next("SoftwareFactoryExecutionCompletedMessage")).GetProperty("isSuccessful").GetBoolean());

        File.WriteAllText($"{App}/modules.config", "<modules />");
        await _agent.Call(Factory, "Restart", ["run", Token, false], _context);
        await Next("SoftwareFactoryShutDownCompletedMessage");
        Assert.False((await Next("SoftwareFactoryExecutionCompletedMessage")).GetProperty("isSuccessful").GetBoolean());
    }

    [Fact]
    public async Task A_module_task_returns_its_result_an_unknown_one_is_refused_and_uninstalling_runs_OnUninstall()
    {
        await Solution();
        await Install("1.0.0");
        Assert.Equal("Test.Factory", File.ReadAllText($"{App}/installed.txt"));

        var result = await _agent.Call(Tasks, "ExecuteModuleTask", [AppId, "Test.Factory.Echo", new[] { "a", "b" }], _context);
        Assert.Equal("a,b", result.GetProperty("returnValue").GetString());

        var unknown = await _agent.Invoke(Tasks, "ExecuteModuleTask", [AppId, "Test.Factory.Nope", Array.Empty<string>()], _context);
        Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
        Assert.Contains("No Module Task with Id 'Test.Factory.Nope' found.", await unknown.Content.ReadAsStringAsync());

        await _agent.Call(Packages, "UninstallPackage", [AppId, new { ModuleIds = new[] { "Test.Factory" } }], _context);
        Assert.Equal("Test.Factory", File.ReadAllText($"{App}/uninstalled.txt"));
    }

    /// <summary>
    /// A task runs in a host of its own application, and an install right after a task runs its
    /// OnInstall in a host that knows the new module.
    /// </summary>
    [Fact]
    public async Task Each_application_gets_its_own_task_host_and_an_install_right_after_a_task_runs_its_OnInstall()
    {
        await Solution();
        const string otherId = "0b7c55a4-6a4e-4d3c-9d3e-6d2f1c9b1a02";
        Directory.CreateDirectory($"{_root}/Other");
        File.WriteAllText($"{_root}/Other/Other.application.config", $"<application version=\"1.0.0\" id=\"{otherId}\" name=\"Other\" location=\"src\"><metadata /></application>");
        File.WriteAllText($"{_root}/Other/modules.config", "<modules />");
        await _agent.Call("SolutionServiceNodeIpcProxy", "AddExistingApplication", [$"{_root}/Other/Other.application.config"], AgentFixture.Context(Sln));
        await Install("1.0.0", applicationId: otherId);

        var result = await _agent.Call(Tasks, "ExecuteModuleTask", [otherId, "Test.Factory.Echo", new[] { "a", "b" }], AgentFixture.Context(Sln, otherId));
        Assert.Equal("a,b", result.GetProperty("returnValue").GetString());
        var notInstalled = await _agent.Invoke(Tasks, "ExecuteModuleTask", [AppId, "Test.Factory.Echo", new[] { "a", "b" }], _context);
        Assert.Contains("No Module Task with Id 'Test.Factory.Echo' found.", await notInstalled.Content.ReadAsStringAsync());

        await Install("1.0.0");
        Assert.Equal("Test.Factory", File.ReadAllText($"{App}/installed.txt"));
    }

    [Fact]
    public async Task A_version_change_runs_Up_migrations_above_the_old_version_and_Down_migrations_back_to_it()
    {
        await Solution();
        await Install("1.0.0");
        Assert.False(File.Exists($"{App}/migrated.txt"));

        // The 1.1.0 migration lies above 1.0.5, so it waits for 1.1.0.
        await Install("1.0.5", "UpdatePackage");
        Assert.False(File.Exists($"{App}/migrated.txt"));

        await Install("1.1.0", "UpdatePackage");
        Assert.Equal("1.1.0", File.ReadAllText($"{App}/migrated.txt"));

        await Install("1.0.0", "UpdatePackage");
        Assert.False(File.Exists($"{App}/migrated.txt"));
    }

    /// <summary>
    /// The file is staged and prompted for; it is written only once the change is confirmed. A
    /// task that throws ends in a failed completion.
    /// </summary>
    [Fact]
    public async Task A_module_task_with_file_changes_writes_them_once_confirmed_and_a_failing_one_completes_failed()
    {
        await Solution();
        await Install("1.0.0");
        await Listen("write");
        var file = $"{App}/out/hello.txt";

        await _agent.Call(Tasks, "ExecuteModuleTaskWithFileChanges", ["write", AppId, "Test.Factory.WriteFile", new[] { file, "Hello" }, false], _context);
        var change = (await Next("SoftwareFactoryPromptChangeMessage")).GetProperty("changes").EnumerateArray().Single();
        Assert.Equal((file, "Create"), (change.GetProperty("fileName").GetString(), change.GetProperty("changeType").GetString()));
        Assert.False(File.Exists(file));

        await Publish("ConfirmFileChangesMessage", new { contextId = "write", confirmations = new[] { new { fileName = file, performChange = true, isIgnored = false } } });
        Assert.True((await Next("SoftwareFactoryExecutionCompletedMessage")).GetProperty("isSuccessful").GetBoolean());
        Assert.Equal("Hello", File.ReadAllText(file));

        await Listen("fail");
        await _agent.Call(Tasks, "ExecuteModuleTaskWithFileChanges", ["fail", AppId, "Test.Factory.WriteFile", Array.Empty<string>(), false], _context);
        Assert.False((await Next("SoftwareFactoryExecutionCompletedMessage")).GetProperty("isSuccessful").GetBoolean());
        Assert.Contains(Logged(), x => x.StartsWith("System.IndexOutOfRangeException"));
    }

    /// <summary>
    /// A solution with one application, the given modules installed by hand, and the module
    /// repository as the solution's.
    /// </summary>
    private async Task Solution(string modules = "")
    {
        await _agent.Call("SolutionServiceNodeIpcProxy", "CreateSolution", [new { AbsolutePath = Sln, Name = "Sln" }]);
        Directory.CreateDirectory(App);
        File.WriteAllText($"{App}/App.application.config", $"<application version=\"1.0.0\" id=\"{AppId}\" name=\"App\" location=\"src\"><metadata /></application>");
        File.WriteAllText($"{App}/modules.config", $"<modules>{modules}</modules>");
        await _agent.Call("SolutionServiceNodeIpcProxy", "AddExistingApplication", [$"{App}/App.application.config"], AgentFixture.Context(Sln));
        await _agent.Call("AssetRepositoryServiceNodeIpcProxy", "UpdateRepositories", [new[] { new { Name = "local", Address = Repo, IsBuiltIn = false, Context = 1 } }], _context);
    }

    private Task Install(string version, string method = "InstallPackage", string applicationId = AppId) =>
        _agent.Call(Packages, method, [applicationId, new { PackageId = "Test.Factory", Version = version, Repository = Repo, InstallationSettings = AllAssets }], AgentFixture.Context(Sln, applicationId));

    /// <summary>
    /// Receives the events of the context (and those without one) as the front end does.
    /// </summary>
    private async Task Listen(string contextId)
    {
        _hub ??= await _agent.ConnectHub();
        _hub.Remove("Receive");
        _events.Clear();
        _hub.On<string, JsonElement>("Receive", (id, payload) => _events.Enqueue((id, payload)));
        await _hub.InvokeAsync("SubscribeToContextId", contextId);
    }

    /// <summary>
    /// Takes events until one of the given kind arrives, failing after a minute.
    /// </summary>
    private async Task<JsonElement> Next(string eventIdentifier)
    {
        for (var waited = 0; waited < 600; waited++)
        {
            while (_events.TryDequeue(out var item))
            {
                _taken.Add(item);
                if (item.Id == eventIdentifier)
                {
                    return item.Payload;
                }
            }
            await Task.Delay(100);
        }
        throw new TimeoutException($"No {eventIdentifier}; had {string.Join(", ", _taken.Select(x => x.Id))}");
    }

    private readonly List<(string Id, JsonElement Payload)> _taken = [];

    private IEnumerable<string> Logged() =>
        _taken.Where(x => x.Id == "ConsoleOutputMessage").Select(x => x.Payload.GetProperty("message").GetString());

    /// <summary>
    /// Sends an event from the front end to the agent.
    /// </summary>
    private async Task Publish(string eventIdentifier, object payload)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "api/ipc/event-aggregator/receive")
        {
            Content = JsonContent.Create(new[] { new { identifier = eventIdentifier, payload = JsonSerializer.Serialize(payload) } })
        };
        request.Headers.Add("Mimedor-IPC-Secret", AgentFixture.Secret);
        (await _agent.CreateClient().SendAsync(request)).EnsureSuccessStatusCode();
    }
}
