/*
 * Exercises the agent's support services (documentation, user settings and context, access checks,
 * IDE lookup, system suggestions and project types) and its event bridging, over the shared
 * AgentFixture. Tests that need a solution build one with NewApplication in a fresh temp folder.
 * StandInLines polls the fixture's StandInLog for lines the agent's outgoing calls leave there,
 * such as open-application requests. The last two tests publish and receive events in process
 * through IpcBridgingEventAggregator.Instance and ContextFilteringEventAggregator. They check that
 * context ids decide which handlers and hub clients see each event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Mimedor.BralaVo.Agent;
using Mimedor.BralaVo.Agent.Events;
using Mimedor.BralaVo.Agent.IpcEvents;
using Mimedor.BralaVo.Agent.NodeIpcProxies;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Xunit;

namespace Mimedor.Agent.Tests;

/// <summary>
/// Documentation, user settings and context, access and token, IDE integration, system
/// suggestions, project types and client events, each called through the agent.
/// </summary>
[Collection("Agent")]
public class SupportTests
{
    /// <summary>
    /// Shared by every test in the Agent collection, so state such as the event aggregator
    /// singleton and PATH must be left as found.
    /// </summary>
    private readonly AgentFixture _agent;

    public SupportTests(AgentFixture agent) => _agent = agent;

    /// <summary>
    /// A solution with one empty application, made through the agent.
    /// </summary>
    private async Task<(string Solution, string ApplicationId)> NewApplication()
    {
        // Forward slashes, so the solution path compares equal to the one the agent reports back.
        var dir = Directory.CreateTempSubdirectory().FullName.Replace('\\', '/');
        var solution = $"{dir}/Demo.isln";
        await _agent.Call("SolutionServiceNodeIpcProxy", "CreateSolution", [new { AbsolutePath = solution, Name = "Demo" }]);
        var app = await _agent.Call("LocalApplicationTemplateServiceNodeIpcProxy", "CreateEmptyApplication", [new
        {
            Name = "App1", Icon = new { Source = "a", Type = 0 }, RelativeOutputLocation = "App1",
            SolutionFilePath = solution, ApplicationFilePath = $"{dir}/App1/App1.application.config"
        }]);
        // The new application's id comes back under output.id.
        return (solution, app.GetProperty("output").GetProperty("id").GetString());
    }

    /// <summary>
    /// Documentation results hold their topics under "value".
    /// </summary>
    private static string[] Titles(JsonElement topics) =>
        topics.GetProperty("value").EnumerateArray().Select(x => x.GetProperty("title").GetString()).ToArray();

    /// <summary>
    /// Polls up to 50 times, 100 ms apart, until at least atLeast lines contain text, then returns
    /// the real count. The count can exceed atLeast, which lets callers assert an exact number;
    /// null lines never match.
    /// </summary>
    private async Task<int> StandInLines(string text, int atLeast)
    {
        for (var i = 0; i < 50 && _agent.StandInLog.Count(x => x?.Contains(text) == true) < atLeast; i++)
        {
            await Task.Delay(100);
        }
        return _agent.StandInLog.Count(x => x?.Contains(text) == true);
    }

    [Fact]
    public async Task Topics_come_from_the_installed_modules_content_and_from_the_server()
    {
        var (solution, appId) = await NewApplication();
        var dir = Path.GetDirectoryName(solution)!;
        // The application's modules.config lists Doc.Mod 1.0.0, so its content folder is looked
        // for at {dir}/.mimedor/modules/Doc.Mod.1.0.0/content.
        new InstalledModules(Path.Combine(dir, "App1", "modules.config")) { Modules = [new InstalledModule { ModuleId = "Doc.Mod", Version = "1.0.0" }] }.Save();
        var content = Directory.CreateDirectory(Path.Combine(dir, ".mimedor", "modules", "Doc.Mod.1.0.0", "content")).FullName;
        // Named {module}.documentation.json; Usage has neither a priority nor context ids.
        File.WriteAllText(Path.Combine(content, "Doc.Mod.documentation.json"),
            """{ "Topics": [ { "Title": "Intro", "Priority": 3, "ContextIds": ["designer"] }, { "Title": "Usage" } ] }""");
        // A JSON file not named after the module must be ignored, so its topic never appears.
        File.WriteAllText(Path.Combine(content, "notes.json"), """{ "Topics": [ { "Title": "Not a topic" } ] }""");

        var local = await _agent.Call("DocumentationServiceNodeIpcProxy", "GetApplicationTopics", [appId, "designer"], AgentFixture.Context(solution));
        // Usage comes back too, so a topic with no context ids is not filtered out by the
        // "designer" context.
        Assert.Equal(new[] { "Intro", "Usage" }, Titles(local));
        Assert.Equal(3, local.GetProperty("value")[0].GetProperty("priority").GetInt32());

        // No context headers; these topics come from the server.
        var online = await _agent.Call("DocumentationServiceNodeIpcProxy", "SearchAllTopics", ["entities"]);
        Assert.Equal(new[] { "Entities" }, Titles(online));
        // Server topics have no priority, so it serializes as null.
        Assert.Equal(JsonValueKind.Null, online.GetProperty("value")[0].GetProperty("priority").ValueKind);
    }

    [Fact]
    public async Task User_settings_round_trip_through_their_file_and_an_unknown_group_changes_nothing()
    {
        var settings = new
        {
            DefaultApplicationLocation = "/work/repos", DiffToolExecutable = "meld", DiffToolArguments = "$LOCAL $REMOTE",
            OpenInIde = new { PreferredIde = 2, RiderPath = "/opt/rider/bin/rider.sh" },
            AdminSettings = new { OrganizationId = "5f0c1a52-3c2b-4c55-9a43-7c1e2f6a9b10" }, SettingGroups = Array.Empty<object>()
        };
        // A successful update returns a null result.
        Assert.Equal(JsonValueKind.Null, (await _agent.Call("UserSettingsServiceNodeIpcProxy", "UpdateUserSettings", [settings])).GetProperty("result").ValueKind);
        var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mimedor Architect", "mimedor.user.config");
        // Kept to prove later that a failed update leaves the file untouched.
        var written = File.ReadAllText(file);

        var read = (await _agent.Call("UserSettingsServiceNodeIpcProxy", "GetUserSettings", [])).GetProperty("result");
        Assert.Equal("/work/repos", read.GetProperty("defaultApplicationLocation").GetString());
        Assert.Equal("$LOCAL $REMOTE", read.GetProperty("diffToolArguments").GetString());
        Assert.Equal(2, read.GetProperty("openInIde").GetProperty("preferredIde").GetInt32());
        Assert.Equal("/opt/rider/bin/rider.sh", read.GetProperty("openInIde").GetProperty("riderPath").GetString());
        Assert.Equal(settings.AdminSettings.OrganizationId, read.GetProperty("adminSettings").GetProperty("organizationId").GetString());

        // Changes the diff tool as well as adding an unknown group, so a partial write would show
        // in the file.
        var unknownGroup = await _agent.Invoke("UserSettingsServiceNodeIpcProxy", "UpdateUserSettings", [settings with
        {
            DiffToolExecutable = "kdiff3", SettingGroups = new object[] { new { Id = "no-such-group", Settings = new[] { new { Id = "a", Value = "b" } } } }
        }]);
        Assert.Equal(HttpStatusCode.InternalServerError, unknownGroup.StatusCode);
        // The whole update is rejected: not even the diff tool change reaches the file.
        Assert.Equal(written, File.ReadAllText(file));
    }

    [Fact]
    public async Task The_current_context_is_the_solution_and_application_the_headers_name()
    {
        var (solution, appId) = await NewApplication();

        // The context is taken from the solution and application headers.
        var context = (await _agent.Call("UserSettingsServiceNodeIpcProxy", "GetCurrentContext", [], AgentFixture.Context(solution, appId))).GetProperty("result");
        Assert.Equal(solution, context.GetProperty("solution").GetProperty("absolutePath").GetString());
        Assert.Equal(appId, context.GetProperty("application").GetProperty("id").GetString());
        // The application reports the id and name of the solution it belongs to.
        Assert.Equal((context.GetProperty("solution").GetProperty("id").GetString(), "Demo"),
            (context.GetProperty("application").GetProperty("solutionId").GetString(), context.GetProperty("application").GetProperty("solutionName").GetString()));

        // Without headers both parts are null rather than an error.
        var none = (await _agent.Call("UserSettingsServiceNodeIpcProxy", "GetCurrentContext", [])).GetProperty("result");
        Assert.Equal(JsonValueKind.Null, none.GetProperty("solution").ValueKind);
        Assert.Equal(JsonValueKind.Null, none.GetProperty("application").ValueKind);
    }

    /// <summary>
    /// The server is asked once per application while the same solution stays open; opening
    /// another solution empties the cache.
    /// </summary>
    [Fact]
    public async Task The_refusal_comes_back_with_the_bearer_token_and_is_cached_per_solution()
    {
        var (solutionA, appA) = await NewApplication();
        var (solutionB, appB) = await NewApplication();
        // Copies the context headers and adds an AuthToken per application.
        async Task<JsonElement> Check(string solution, string appId) =>
            (await _agent.Call("UserAccessServiceNodeIpcProxy", "CheckUserPrivilegesForApplication", [appId],
                new Dictionary<string, string>(AgentFixture.Context(solution)) { ["AuthToken"] = "token-" + appId })).GetProperty("result");

        var refused = await Check(solutionA, appA);
        Assert.False(refused.GetProperty("hasAccess").GetBoolean());
        Assert.Equal(appA, refused.GetProperty("applicationId").GetString());
        // The token reaches the server as a bearer header, exactly once.
        Assert.Equal(1, await StandInLines($"open-application Authorization: Bearer token-{appA}", 1));

        await Check(solutionA, appA);
        // The second check on the same open solution is answered from the cache, so the request
        // count stays at one.
        Assert.Equal(1, await StandInLines($"open-application {{\"ApplicationId\":\"{appA}\"", 1));
        await Check(solutionB, appB);
        await Check(solutionA, appA);
        // Checking solution B empties the cache, so going back to A asks the server a second time.
        Assert.Equal(2, await StandInLines($"open-application {{\"ApplicationId\":\"{appA}\"", 2));

        var set = await _agent.Call("TokenServiceNodeIpcProxy", "Set", ["unused-token"]);
        // Setting a token returns a null result.
        Assert.Equal(JsonValueKind.Null, set.GetProperty("result").ValueKind);
    }

    /// <summary>
    /// Of the Rider installations found, the highest build wins, compared field by field.
    /// </summary>
    [Fact]
    public async Task Rider_is_the_highest_build_found_and_visual_studio_is_not_here()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var path = Environment.GetEnvironmentVariable("PATH");
        // Worked example: compared field by field, 10 beats 9 in the second field, so 999.10.1
        // must win; compared as text, 999.9.5 would rank higher.
        foreach (var build in new[] { "999.9.5", "999.10.1" })
        {
            Directory.CreateDirectory(Path.Combine(root, build, "bin"));
            File.WriteAllText(Path.Combine(root, build, "bin", "rider.sh"), "");
            File.WriteAllText(Path.Combine(root, build, "build.txt"), "RD-" + build);
            // Each build's bin folder is put in front of the current PATH.
            path = Path.Combine(root, build, "bin") + Path.PathSeparator + path;
        }
        // PATH is process-wide and read by the agent, so it is restored in finally even if the
        // call fails.
        var original = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", path);
        try
        {
            var rider = await _agent.Call("IdeIntegrationServiceNodeIpcProxy", "GetRiderPath", []);
            Assert.Equal(Path.Combine(root, "999.10.1", "bin", "rider.sh"), rider.GetProperty("output").GetString());
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", original);
        }

        // No instances are found on this machine, and opening a solution fails with a server
        // error.
        Assert.Empty((await _agent.Call("IdeIntegrationServiceNodeIpcProxy", "GetVisualStudioInstances", [])).GetProperty("output").EnumerateArray());
        var open = await _agent.Invoke("IdeIntegrationServiceNodeIpcProxy", "TryOpenInVisualStudio", [new { FilePath = root + "/Demo.sln" }]);
        Assert.Equal(HttpStatusCode.InternalServerError, open.StatusCode);
    }

    /// <summary>
    /// The inotify suggestion counts as applied only when both limits are 16384 or more.
    /// </summary>
    [Fact]
    public async Task The_inotify_suggestion_follows_this_machines_limits_and_cannot_be_applied_here()
    {
        // Reads this machine's real limits, so the expected value depends on where the test runs.
        var limits = new[] { "max_user_instances", "max_user_watches" }
            .Select(x => int.Parse(File.ReadAllText("/proc/sys/fs/inotify/" + x).Trim()));

        var suggestion = Assert.Single((await _agent.Call("SystemSuggestionsServiceNodeIpcProxy", "GetSuggestions", [])).GetProperty("result").EnumerateArray());
        Assert.Equal(2, suggestion.GetProperty("type").GetInt32());
        // Applied only when both limits reach 16384; e.g. 128 instances with 524288 watches gives
        // false.
        Assert.Equal(limits.All(x => x >= 16384), suggestion.GetProperty("applied").GetBoolean());

        // Asking to apply suggestion type 2 fails with a server error.
        var apply = await _agent.Invoke("SystemSuggestionsServiceNodeIpcProxy", "ApplySuggestions", [new[] { 2 }]);
        Assert.Equal(HttpStatusCode.InternalServerError, apply.StatusCode);
        Assert.Contains("not supported on Linux", await apply.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Project_types_are_looked_up()
    {
        // Only the shape is checked: the result must be an array.
        var types = await _agent.Call("CommonLookupServiceNodeIpcProxy", "LookupProjectTypes", []);

        Assert.Equal(JsonValueKind.Array, types.GetProperty("result").ValueKind);
    }

    /// <summary>
    /// A handler that filters by context, as the software factory's process managers do, gets the
    /// received events of its own context only.
    /// </summary>
    [Fact]
    public async Task Received_events_reach_the_handlers_of_their_context()
    {
        var received = new List<ConfirmFileChangesMessage>();
        // Wraps the bridging singleton so this handler sees ctx-a events only.
        var contextAggregator = new ContextFilteringEventAggregator(IpcBridgingEventAggregator.Instance, "ctx-a");
        // Subscribe returns the delegate that removes the handler again.
        var unsubscribe = contextAggregator.Subscribe<ConfirmFileChangesMessage>(received.Add);

        // Posts two events, one for ctx-b and one for ctx-a; each payload is a JSON string nested
        // inside the JSON body.
        var request = new HttpRequestMessage(HttpMethod.Post, "api/ipc/event-aggregator/receive")
        {
            Content = JsonContent.Create(new[] { "ctx-b", "ctx-a" }.Select(x => new
            {
                identifier = nameof(ConfirmFileChangesMessage),
                payload = JsonSerializer.Serialize(new { ContextId = x, Confirmations = new[] { new { FileName = x + ".cs", PerformChange = true } } })
            }))
        };
        // The receive endpoint takes the fixture's shared secret in this header.
        request.Headers.Add("Mimedor-IPC-Secret", AgentFixture.Secret);
        (await _agent.CreateClient().SendAsync(request)).EnsureSuccessStatusCode();
        // The handler is removed so it does not stay on the singleton for later tests.
        unsubscribe();

        Assert.Equal("ctx-a.cs", Assert.Single(received).Confirmations.Single().FileName);
    }

    /// <summary>
    /// An event with a context goes only to the clients subscribed to it; one without goes to all.
    /// </summary>
    [Fact]
    public async Task Hub_clients_get_the_events_of_their_context_and_those_of_none()
    {
        await _agent.Call("CommonLookupServiceNodeIpcProxy", "LookupProjectTypes", []);
        // One list per context; handlers run on hub threads, hence the lock.
        var messages = new Dictionary<string, List<string>> { ["ctx-a"] = [], ["ctx-b"] = [] };
        var clients = new List<HubConnection>();
        foreach (var (contextId, list) in messages)
        {
            var client = await _agent.ConnectHub();
            client.On<string, JsonElement>("Receive", (id, payload) =>
            {
                // The prefix filter ignores other console output from the shared agent.
                if (id == nameof(ConsoleOutputMessage) && payload.GetProperty("message").GetString()!.StartsWith("hub-test"))
                {
                    lock (list) list.Add(payload.GetProperty("message").GetString());
                }
            });
            // Each client subscribes to its own context before anything is published.
            await client.InvokeAsync("SubscribeToContextId", contextId);
            clients.Add(client);
        }

        // Published through a ctx-a filter, so only the ctx-a client should get it.
        new ContextFilteringEventAggregator(IpcBridgingEventAggregator.Instance, "ctx-a").Publish(ConsoleOutputMessage.Info("hub-test a"));
        // Published with no context, so both clients should get it.
        IpcBridgingEventAggregator.Instance.Publish(ConsoleOutputMessage.Info("hub-test all"));
        // Three messages are expected: two for ctx-a and one for ctx-b.
        for (var i = 0; i < 50 && messages.Values.Sum(x => x.Count) < 3; i++)
        {
            await Task.Delay(100);
        }

        Assert.Equal(new[] { "hub-test a", "hub-test all" }, messages["ctx-a"]);
        Assert.Equal(new[] { "hub-test all" }, messages["ctx-b"]);
        // Connections are disposed so they do not keep receiving events after this test.
        foreach (var client in clients)
        {
            await client.DisposeAsync();
        }
    }
}
