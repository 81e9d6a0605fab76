/*
 * Calls the agent's solution and application services by proxy name, usually with a context built
 * from the solution path, and checks both the answers, whose payloads sit under r or value, and
 * the files written in fresh temporary folders. NewApplication creates an application, and a
 * solution when none is given, through CreateEmptyApplication. Domain and Patch then write
 * designer and package files straight into the application folder. Messages pushed over the
 * SignalR hub are collected in concurrent queues, since handlers run apart from the test, and
 * Until polls for them because they arrive after the call returns.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Mimedor.BralaVo.Common;
using Xunit;

namespace Mimedor.Agent.Tests;

/// <summary>
/// Solutions and applications run through the agent: solutions it creates or an old one laid in,
/// applications made by CreateEmptyApplication, given a Domain designer with one package by hand.
/// The client version is set for these tests, as the front end's --client-version sets it, and put
/// back after each.
/// </summary>
[Collection("Agent")]
public class SolutionTests : IDisposable
{
    private const string Solutions = "SolutionServiceNodeIpcProxy";
    private const string Applications = "ApplicationServiceNodeIpcProxy";
    private readonly AgentFixture _agent;

    /// <summary>
    /// Captured when the instance is built, before 4.5.0 is set, because ClientVersion is
    /// process-wide and other test classes in the collection read it.
    /// </summary>
    private readonly string _clientVersion = ClientVersion.Version;

    public SolutionTests(AgentFixture agent)
    {
        _agent = agent;
        ClientVersion.SetVersion("4.5.0");
    }

    public void Dispose() => ClientVersion.SetVersion(_clientVersion);

    [Fact]
    public async Task An_updated_solution_reopens_with_its_changes_and_a_missing_one_has_no_home_screen_details()
    {
        // Dir gives forward slashes, so paths built here compare equal to those the agent reports.
        var sln = Dir() + "/Demo.isln";
        await _agent.Call(Solutions, "CreateSolution", [new { AbsolutePath = sln, Name = "Demo" }]);
        // The update goes with the solution's context; Description and Icon are the values read
        // back below.
        await _agent.Call(Solutions, "UpdateSolution", [new { AbsolutePath = sln, Name = "Shop", Description = "Shop solution", Icon = "shop.png", IconType = 1 }], AgentFixture.Context(sln));

        // A solution created by this agent needs no migration, so requiresMigration is 0.
        var solution = (await _agent.Call(Solutions, "GetSolution", [sln])).GetProperty("r");
        Assert.Equal(("Shop", "Shop solution", 0), (solution.GetProperty("name").GetString(), solution.GetProperty("description").GetString(), solution.GetProperty("requiresMigration").GetInt32()));
        var details = (await _agent.Call(Solutions, "GetHomeScreenSolutionDetails", [sln])).GetProperty("r");
        Assert.Equal(("Shop", "shop.png"), (details.GetProperty("name").GetString(), details.GetProperty("icon").GetString()));
        // A solution path with no file gives a null payload rather than an error.
        Assert.Equal(JsonValueKind.Null, (await _agent.Call(Solutions, "GetHomeScreenSolutionDetails", [Dir() + "/None.isln"])).GetProperty("r").ValueKind);
    }

    [Fact]
    public async Task An_old_solution_is_migrated_step_by_step_and_one_too_old_is_left_as_it_was()
    {
        var dir = Copy("Old");
        var sln = dir + "/Old.isln";
        // The laid-in solution reports 1, meaning it must be migrated before use.
        Assert.Equal(1, (await _agent.Call(Solutions, "GetSolution", [sln])).GetProperty("r").GetProperty("requiresMigration").GetInt32());

        await _agent.Call(Solutions, "MigrationSolution", [sln], AgentFixture.Context(sln));

        var solution = (await _agent.Call(Solutions, "GetSolution", [sln])).GetProperty("r");
        // After migration the solution needs nothing more, and its module cache path is
        // .mimedor/modules.
        Assert.Equal((0, ".mimedor/modules"), (solution.GetProperty("requiresMigration").GetInt32(), solution.GetProperty("moduleCacheRelativePath").GetString()));
        // 2.1.0 moves the association end flags into a type reference and makes a composition an association.
        var association = File.ReadAllText(dir + "/Legacy/Mimedor.Metadata/Domain/Legacy.Domain/Associations/Association/a1.xml");
        Assert.Contains("<typeId>c2</typeId>", association);
        Assert.Contains("<associationType>Association</associationType>", association);
        // 3.0.0 names the designer file and id after the designer, moves the module cache and the output one level up.
        var config = (await _agent.Call(Applications, "GetConfiguration", ["aaaaaaaa-0000-0000-0000-000000000001"], AgentFixture.Context(sln))).GetProperty("value");
        var designer = config.GetProperty("designers")[0];
        Assert.Equal(("6ab29b31-27af-4f56-a67c-986d82097d63", "Mimedor.Metadata/Domain/Domain.designer.config", "../out"),
            (designer.GetProperty("id").GetString(), designer.GetProperty("relativeLocation").GetString(), config.GetProperty("relativeLocation").GetString()));
        // The old per-designer application file is gone, and the cache content now sits under the
        // solution folder's .mimedor/modules.
        Assert.False(File.Exists(dir + "/Legacy/Mimedor.Metadata/Domain/Domain.application.config"));
        Assert.True(File.Exists(dir + "/.mimedor/modules/Some.Module/readme.txt"));
        // 3.1.0 moves the output log beside the application, its paths made relative to it.
        Assert.Contains("<ApplicationRelativeFilePath>out/A.cs</ApplicationRelativeFilePath>", File.ReadAllText(dir + "/Legacy/Legacy.application.output.log"));

        // A second copy with its solution version lowered from 2.0.0 to 1.0.0, older than the
        // migration steps handle.
        var tooOld = Copy("Old") + "/Old.isln";
        File.WriteAllText(tooOld, File.ReadAllText(tooOld).Replace("<version>2.0.0", "<version>1.0.0"));
        var before = File.ReadAllText(tooOld);
        var messages = new ConcurrentQueue<string>();
        // Connected before the migration call, so the console message cannot arrive unheard.
        await using var hub = await _agent.ConnectHub();
        hub.On<string, JsonElement>("Receive", (name, payload) =>
        {
            if (name == "ConsoleOutputMessage") messages.Enqueue(payload.GetProperty("message").GetString());
        });
        // The call itself returns normally; the refusal is reported only as a console message
        // naming the required older release.
        await _agent.Call(Solutions, "MigrationSolution", [tooOld], AgentFixture.Context(tooOld));
        await Until(() => messages.Any(x => x.Contains("Please install Mimedor Architect v1.9.0")));
        // The solution file is unchanged, character for character.
        Assert.Equal(before, File.ReadAllText(tooOld));
    }

    [Fact]
    public async Task Applications_are_added_listed_put_in_folders_and_removed_but_not_added_twice()
    {
        // Alpha and Beta are created in separate folders, each with its own solution, so Beta's
        // file lies outside Alpha's solution.
        var (sln, alpha, _) = await NewApplication(Dir(), "Alpha");
        var (_, beta, betaPath) = await NewApplication(Dir(), "Beta");
        // All calls below act on Alpha's solution.
        var context = AgentFixture.Context(sln);

        // Adds Beta's existing file to Alpha's solution and answers with Beta's own id and name.
        var added = (await _agent.Call(Solutions, "AddExistingApplication", [betaPath], context)).GetProperty("r");
        Assert.Equal((beta, "Beta"), (added.GetProperty("id").GetString(), added.GetProperty("name").GetString()));
        // The same path a second time is refused with a server error saying it already exists.
        var twice = await _agent.Invoke(Solutions, "AddExistingApplication", [betaPath], context);
        Assert.Equal(HttpStatusCode.InternalServerError, twice.StatusCode);
        Assert.Contains("already exists", await twice.Content.ReadAsStringAsync());
        await _agent.Call(Solutions, "UpdateSolutionFolders", [new { Applications = new[] { new { Id = beta, SolutionFolder = "External" } } }], context);

        var listed = (await _agent.Call(Solutions, "GetApplications", [sln])).GetProperty("r").EnumerateArray();
        // Alpha was never put in a folder, so its solutionFolder is null.
        Assert.Equal([("Alpha", null), ("Beta", "External")], listed.Select(x => (x.GetProperty("name").GetString(), x.GetProperty("solutionFolder").GetString())));
        // With the solution context both applications are found; the path lookup on the next line
        // needs no context.
        Assert.Equal(2, (await _agent.Call(Applications, "LookupApplications", [], context)).GetProperty("value").GetArrayLength());
        Assert.Equal(beta, (await _agent.Call(Applications, "LookupApplication", [betaPath])).GetProperty("value").GetProperty("id").GetString());
        var application = (await _agent.Call(Applications, "GetApplication", [beta], context)).GetProperty("value");
        // solutionName is Alpha because Beta now belongs to Alpha's solution.
        Assert.Equal(("Beta", "Alpha"), (application.GetProperty("name").GetString(), application.GetProperty("solutionName").GetString()));

        await _agent.Call(Solutions, "RemoveApplication", [beta], context);
        Assert.Equal(alpha, (await _agent.Call(Solutions, "GetApplications", [sln])).GetProperty("r").EnumerateArray().Single().GetProperty("id").GetString());
        // Removing detaches Beta from the solution but leaves its file on disk.
        Assert.True(File.Exists(betaPath));
    }

    [Fact]
    public async Task Configuration_designer_and_module_settings_are_saved_and_tell_hub_clients()
    {
        var dir = Dir();
        var (sln, id, path) = await NewApplication(dir, "Shop");
        // Gives the application the designer with id dsg, which SetDesignerEnabled targets below.
        Domain($"{dir}/Shop", id, "Shop.Domain");
        // Adds a module setting group db with a provider value, inserted before the closing tag.
        Patch(path, "</application>", "<moduleSettings><group id=\"db\" title=\"Database\"><module>Shop.Base</module><settings>" +
            "<setting id=\"provider\" title=\"Provider\" type=\"text\"><value>sqlite</value></setting></settings></group></moduleSettings></application>");
        var context = AgentFixture.Context(sln);
        var changed = new ConcurrentQueue<string>();
        await using var hub = await _agent.ConnectHub();
        hub.On<string, JsonElement>("Receive", (name, payload) =>
        {
            // Queues the description carried in each settings-changed message.
            if (name == "ApplicationSettingsChangedMessage") changed.Enqueue(payload.GetProperty("appSettings").GetProperty("description").GetString());
        });

        // The name stays Shop, so even with renaming on, the files already match and the name is
        // reported in sync.
        var saved = (await _agent.Call(Applications, "UpdateConfiguration", [Settings(id, "Shop", "Shop front"), new { RenameUnderlyingFiles = true }], context)).GetProperty("value");
        Assert.True(saved.GetProperty("isNameInSyncWithFileSystem").GetBoolean());
        await _agent.Call(Applications, "SetDesignerEnabled", [id, "dsg", false], context);
        await _agent.Call(Applications, "UpdateModuleSettings", [id, new { Id = "db", Settings = new[] { new { Id = "provider", Value = "postgres" } } }], context);

        var config = (await _agent.Call(Applications, "GetConfiguration", [id], context)).GetProperty("value");
        Assert.Equal("Shop front", config.GetProperty("description").GetString());
        Assert.True(config.GetProperty("designers")[0].GetProperty("isDisabled").GetBoolean());
        Assert.Equal("postgres", config.GetProperty("moduleSettingGroups")[0].GetProperty("settings")[0].GetProperty("value").GetString());
        // The hub message is checked last; Until polls because it may arrive after the calls
        // return.
        await Until(() => changed.Contains("Shop front"));
    }

    /// <summary>
    /// The solution lies in a folder named like the application, which keeps its name.
    /// </summary>
    [Fact]
    public async Task A_rename_moves_the_files_now_or_later_and_keeps_the_references_of_other_applications()
    {
        // dir ends in /Shop, so the solution folder carries the same name as the Shop application.
        var dir = Dir() + "/Shop";
        var (sln, shop, _) = await NewApplication(dir, "Shop");
        // Client joins the solution NewApplication made for Shop instead of creating its own.
        var (_, client, _) = await NewApplication(dir, "Client", sln);
        Domain($"{dir}/Shop", shop, "Shop.Domain");
        // Worked path: from dir/Client/Mimedor.Metadata/Domain/Client.Domain, the four ../ steps
        // reach dir, and Shop/... then leads into Shop's package.
        var clientPackage = Domain($"{dir}/Client", client, "Client.Domain",
            "<reference packageId=\"Shop.Domain\" include=\"Shop.Domain\"><path>../../../../Shop/Mimedor.Metadata/Domain/Shop.Domain/Shop.Domain.pkg.config</path></reference>");
        var context = AgentFixture.Context(sln);
        var tasks = new ConcurrentQueue<string>();
        await using var hub = await _agent.ConnectHub();
        hub.On<string, JsonElement>("Receive", (name, payload) =>
        {
            if (name == "TaskStartedMessage") tasks.Enqueue(payload.GetProperty("message").GetString());
        });

        // Renaming with files moves the folder, renames the package to Store.Domain and rewrites
        // Client's reference to the new path.
        var renamed = (await _agent.Call(Applications, "UpdateConfiguration", [Settings(shop, "Store"), new { RenameUnderlyingFiles = true }], context)).GetProperty("value");
        Assert.True(renamed.GetProperty("isNameInSyncWithFileSystem").GetBoolean());
        Assert.False(Directory.Exists(dir + "/Shop"));
        Assert.True(File.Exists(dir + "/Store/Mimedor.Metadata/Domain/Store.Domain/Store.Domain.pkg.config"));
        Assert.Contains("<path>../../../../Store/Mimedor.Metadata/Domain/Store.Domain/Store.Domain.pkg.config</path>", File.ReadAllText(clientPackage));
        await Until(() => tasks.Contains("Renaming application from 'Shop' to 'Store'"));

        // Saved without its files, a rename is carried out later by SynchronizeUnderlyingPaths, and only when asked.
        var later = (await _agent.Call(Applications, "UpdateConfiguration", [Settings(client, "Buyer"), new { RenameUnderlyingFiles = false }], context)).GetProperty("value");
        Assert.False(later.GetProperty("isNameInSyncWithFileSystem").GetBoolean());
        // With renaming off, synchronizing leaves every file where it was.
        await _agent.Call(Applications, "SynchronizeUnderlyingPaths", [client, new { RenameUnderlyingFiles = false }], context);
        Assert.True(File.Exists(clientPackage));
        await _agent.Call(Applications, "SynchronizeUnderlyingPaths", [client, new { RenameUnderlyingFiles = true }], context);
        Assert.False(Directory.Exists(dir + "/Client"));
        // Buyer's renamed package still points at Store's package, so the earlier rewrite survives
        // the second rename.
        Assert.Contains("Store/Mimedor.Metadata/Domain/Store.Domain/Store.Domain.pkg.config", File.ReadAllText(dir + "/Buyer/Mimedor.Metadata/Domain/Buyer.Domain/Buyer.Domain.pkg.config"));
        var listed = (await _agent.Call(Solutions, "GetApplications", [sln])).GetProperty("r").EnumerateArray();
        // Order sorts the paths so that Buyer comes before Store whatever order the agent lists
        // them in.
        Assert.Equal([dir + "/Buyer/Buyer.application.config", dir + "/Store/Store.application.config"], listed.Select(x => x.GetProperty("absolutePath").GetString()).Order());
    }

    [Fact]
    public async Task A_copy_takes_the_tracked_files_that_exist_and_a_deleted_application_leaves_no_files()
    {
        var dir = Dir();
        var (sln, alpha, path) = await NewApplication(dir, "Alpha");
        Domain($"{dir}/Alpha", alpha, "Alpha.Domain");
        // An element with id el-1 in Alpha's package, referred to by the output log below.
        AgentFixture.Write($"{dir}/Alpha/Mimedor.Metadata/Domain/Alpha.Domain/Elements/Customer.xml", "<class id=\"el-1\" type=\"Class\" typeId=\"class\"><name>Customer</name><parentFolderId>Alpha.Domain</parentFolderId><packageId>Alpha.Domain</packageId></class>");
        // The log tracks Program.cs, tied to el-1, and Gone.cs, which is never written.
        AgentFixture.Write($"{dir}/Alpha/.mimedor/output-log.xml", "<outputLog><files><file relativePath=\"Api/Program.cs\"><models><model id=\"el-1\" locationType=\"Line\" locationValue=\"3\" /></models></file>" +
            "<file relativePath=\"Api/Gone.cs\" /></files></outputLog>");
        // ../out is relative to the application folder: dir/Alpha/../out is dir/out.
        AgentFixture.Write($"{dir}/out/Api/Program.cs", "class Program {}");

        // The single correlation ties el-1 to the absolute path of Program.cs under dir/out.
        var correlation = (await _agent.Call("ModelerManagementServiceNodeIpcProxy", "GetMetadataOutputFileCorrelations", [alpha], AgentFixture.Context(sln))).GetProperty("result").GetProperty("items").EnumerateArray().Single();
        Assert.Equal(("el-1", $"{dir}/out/Api/Program.cs"), (correlation.GetProperty("modelId").GetString(), correlation.GetProperty("files")[0].GetProperty("absolutePath").GetString()));

        var copyPath = $"{dir}/Gamma/Gamma.application.config";
        // Copies into Gamma with its own output location ../out2, taking the tracked files and
        // writing gitignore entries.
        await _agent.Call(Applications, "CopyApplication", [new { ApplicationPath = path, NewPath = copyPath, NewName = "Gamma", NewRelativeOutputLocation = "../out2", CopyTrackedFiles = true, SetGitIgnoreEntries = true }]);
        var copy = (await _agent.Call(Applications, "LookupApplication", [copyPath])).GetProperty("value");
        Assert.Equal(("Gamma", "../out2"), (copy.GetProperty("name").GetString(), copy.GetProperty("relativeLocation").GetString()));
        // The copy gets a fresh application id.
        Assert.NotEqual(alpha, copy.GetProperty("id").GetString());
        var copiedElement = Directory.GetFiles($"{dir}/Gamma", "*.xml", SearchOption.AllDirectories).Select(File.ReadAllText).Single(x => x.Contains("<name>Customer</name>"));
        // The copied element's id is read from its first id attribute; it must differ from el-1
        // and appear in the copied output log.
        var copiedId = Regex.Match(copiedElement, "id=\"([^\"]+)\"").Groups[1].Value;
        Assert.NotEqual("el-1", copiedId);
        Assert.Contains($"id=\"{copiedId}\"", File.ReadAllText($"{dir}/Gamma/.mimedor/output-log.xml"));
        Assert.Equal("class Program {}", File.ReadAllText($"{dir}/out2/Api/Program.cs"));
        // Only tracked files that exist are copied, so Gone.cs is not created.
        Assert.False(File.Exists($"{dir}/out2/Api/Gone.cs"));
        Assert.True(File.Exists($"{dir}/Gamma/.gitignore"));
        // Waits for a logged request whose JSON carries the name Gamma; ?. skips null entries.
        await Until(() => _agent.StandInLog.Any(x => x?.Contains("\"Name\":\"Gamma\"") == true));

        await _agent.Call(Applications, "DeleteApplication", [copyPath]);
        // Deleting removes the copy's whole folder and leaves the source application's file in
        // place.
        Assert.False(Directory.Exists($"{dir}/Gamma"));
        Assert.True(File.Exists(path));
    }

    /// <summary>
    /// Without a solution path, a new solution dir/name.isln is made; given one, the application
    /// joins that solution. Returns the solution, the new id and the application file path.
    /// </summary>
    private async Task<(string Sln, string Id, string Path)> NewApplication(string dir, string name, string sln = null)
    {
        sln ??= $"{dir}/{name}.isln";
        var path = $"{dir}/{name}/{name}.application.config";
        var id = (await _agent.Call("LocalApplicationTemplateServiceNodeIpcProxy", "CreateEmptyApplication", [new
        {
            Name = name, Icon = new { Type = 0, Source = "cube" }, RelativeOutputLocation = "../out", SolutionFilePath = sln, ApplicationFilePath = path
        }])).GetProperty("output").GetProperty("id").GetString();
        return (sln, id, path);
    }

    /// <summary>
    /// Settings sent to UpdateConfiguration, with the output location fixed at ../out as
    /// NewApplication uses.
    /// </summary>
    private static object Settings(string id, string name, string description = null) =>
        new { Id = id, Name = name, Description = description, RelativeLocation = "../out", Icon = "cube", IconType = 0, MetadataNamingConvention = 2 };

    /// <summary>
    /// Gives an application the Domain designer ("dsg") holding one package, whose id is its name.
    /// </summary>
    private static string Domain(string appDir, string appId, string package, string references = null)
    {
        // The application config is found through the folder name and relies on the empty metadata
        // element that CreateEmptyApplication writes.
        Patch($"{appDir}/{Path.GetFileName(appDir)}.application.config", "<metadata />",
            "<metadata><location id=\"dsg\" name=\"Domain\" location=\"Mimedor.Metadata/Domain/Domain.designer.config\" /></metadata>");
        AgentFixture.Write($"{appDir}/Mimedor.Metadata/Domain/Domain.designer.config", "<config><id>dsg</id><name>Domain</name><packageReferences>" +
            $"<packageReference packageId=\"{package}\" include=\"{package}\"><path>{package}/{package}.pkg.config</path></packageReference></packageReferences></config>");
        // The package file path is returned so tests can read references rewritten by renames.
        var file = $"{appDir}/Mimedor.Metadata/Domain/{package}/{package}.pkg.config";
        AgentFixture.Write(file, $"<package id=\"{package}\" type=\"Domain Package\" typeId=\"domain\"><applicationId>{appId}</applicationId><designerId>dsg</designerId>" +
            $"<name>{package}</name><references>{references}</references></package>");
        return file;
    }

    /// <summary>
    /// Each call makes a new temporary folder, with backslashes turned into forward slashes for
    /// string comparison.
    /// </summary>
    private static string Dir() => Directory.CreateTempSubdirectory().FullName.Replace('\\', '/');

    /// <summary>
    /// Copies a laid-in solution from the test output as text, keeping relative paths, into a fresh
    /// folder.
    /// </summary>
    private static string Copy(string solution)
    {
        var source = Path.Combine(AppContext.BaseDirectory, "Solutions", solution);
        var dir = Dir();
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            AgentFixture.Write(Path.Combine(dir, Path.GetRelativePath(source, file)), File.ReadAllText(file));
        }
        return dir;
    }

    /// <summary>
    /// Replaces every occurrence, and leaves the file unchanged if the text is not found.
    /// </summary>
    private static void Patch(string path, string from, string to) => File.WriteAllText(path, File.ReadAllText(path).Replace(from, to));

    /// <summary>
    /// Polls up to 100 times, 100 ms apart, for about ten seconds, then asserts once more so that a
    /// condition never met fails the test.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 100 && !done(); i++)
        {
            await Task.Delay(100);
        }
        Assert.True(done());
    }
}
