using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Mimedor.Agent.Tests;

/// <summary>
/// Calls the agent through its real host, IpcController and Unity container.
/// </summary>
[Collection("Agent")]
public class AgentHostTests
{
    private const string SolutionProxy = "SolutionServiceNodeIpcProxy";
    private readonly AgentFixture _agent;

    public AgentHostTests(AgentFixture agent) => _agent = agent;

    private static async Task<JsonElement> Json(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task A_created_solution_is_written_and_read_back_and_cannot_be_created_twice()
    {
        // Backslashes are replaced, so the path sent in JSON has only forward slashes.
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Demo.isln").Replace('\\', '/');
        var dto = new { AbsolutePath = path, Name = "Demo", Description = "A demo" };

        var created = await _agent.Call(SolutionProxy, "CreateSolution", [dto]);
        // CreateSolution returns nothing, so the result's r property is null.
        Assert.Equal(JsonValueKind.Null, created.GetProperty("r").ValueKind);
        Assert.True(File.Exists(path));

        var solution = (await _agent.Call(SolutionProxy, "GetSolution", [path])).GetProperty("r");
        Assert.Equal("Demo", solution.GetProperty("name").GetString());
        Assert.Equal("A demo", solution.GetProperty("description").GetString());
        Assert.False(string.IsNullOrEmpty(solution.GetProperty("id").GetString()));

        // Invoke returns the raw response rather than the parsed result, so the error status can
        // be checked.
        var again = await _agent.Invoke(SolutionProxy, "CreateSolution", [dto]);
        Assert.Equal(HttpStatusCode.InternalServerError, again.StatusCode);
        Assert.Contains("already exists", (await Json(again)).GetProperty("message").GetString());
    }

    [Fact]
    public async Task A_request_without_the_secret_is_refused()
    {
        // A bare client sends this request without the secret that the fixture's calls carry. The
        // parameters are JSON-encoded strings, so the path is quoted inside the string.
        var response = await _agent.CreateClient().PostAsJsonAsync("api/ipc/invoke", new
        {
            headers = new object[0],
            typeName = "Mimedor.BralaVo.Agent." + SolutionProxy,
            methodName = "GetSolution",
            methodParameters = new[] { "\"/nowhere.isln\"" }
        });

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
    }

    [Fact]
    public async Task An_unknown_method_comes_back_as_the_serialized_error()
    {
        var response = await _agent.Invoke(SolutionProxy, "NoSuchMethod", []);

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        var error = await Json(response);
        Assert.Equal("Unknown method: NoSuchMethod", error.GetProperty("message").GetString());
        // The message text also appears inside the serialized stack trace.
        Assert.Contains("Unknown method: NoSuchMethod", error.GetProperty("stackTrace").GetString());
    }
}
