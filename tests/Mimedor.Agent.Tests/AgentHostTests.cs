using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Mimedor.BralaVo.Agent.IPC;
using Mimedor.BralaVo.Agent.IPC.Middleware;
using Xunit;

namespace Mimedor.Agent.Tests;

/// <summary>
/// Calls the agent through its real host, IpcController and Unity container.
/// </summary>
public class AgentHostTests : IClassFixture<AgentHostTests.Agent>
{
    private const string Secret = "test-secret";
    private const string SolutionProxy = "Mimedor.BralaVo.Agent.SolutionServiceNodeIpcProxy";
    private readonly Agent _agent;

    public AgentHostTests(Agent agent) => _agent = agent;

    public class Agent : WebApplicationFactory<Program>
    {
        protected override void ConfigureWebHost(IWebHostBuilder builder) =>
            builder.ConfigureIpcSecurity(["--mimedor-ipc-secret", Secret]);
    }

    private async Task<HttpResponseMessage> Invoke(string methodName, object[] parameters, bool withSecret = true)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "api/ipc/invoke")
        {
            Content = JsonContent.Create(new
            {
                headers = Array.Empty<object>(),
                typeName = SolutionProxy,
                methodName,
                methodParameters = parameters.Select(x => JsonSerializer.Serialize(x)).ToArray()
            })
        };
        if (withSecret)
        {
            request.Headers.Add("Mimedor-IPC-Secret", Secret);
        }
        return await _agent.CreateClient().SendAsync(request);
    }

    private static async Task<JsonElement> Json(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task A_created_solution_is_written_and_read_back_and_cannot_be_created_twice()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Demo.isln").Replace('\\', '/');
        var dto = new { AbsolutePath = path, Name = "Demo", Description = "A demo" };

        var created = await Invoke("CreateSolution", [dto]);
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        Assert.Equal(JsonValueKind.Null, (await Json(created)).GetProperty("r").ValueKind);
        Assert.True(File.Exists(path));

        var solution = (await Json(await Invoke("GetSolution", [path]))).GetProperty("r");
        Assert.Equal("Demo", solution.GetProperty("name").GetString());
        Assert.Equal("A demo", solution.GetProperty("description").GetString());
        Assert.False(string.IsNullOrEmpty(solution.GetProperty("id").GetString()));

        var again = await Invoke("CreateSolution", [dto]);
        Assert.Equal(HttpStatusCode.InternalServerError, again.StatusCode);
        Assert.Contains("already exists", (await Json(again)).GetProperty("message").GetString());
    }

    [Fact]
    public async Task A_request_without_the_secret_is_refused()
    {
        var response = await Invoke("GetSolution", ["/nowhere.isln"], withSecret: false);

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
    }

    [Fact]
    public async Task An_unknown_method_comes_back_as_the_serialized_error()
    {
        var response = await Invoke("NoSuchMethod", []);

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        var error = await Json(response);
        Assert.Equal("Unknown method: NoSuchMethod", error.GetProperty("message").GetString());
        Assert.Contains("Unknown method: NoSuchMethod", error.GetProperty("stackTrace").GetString());
    }
}
