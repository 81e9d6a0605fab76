/*
 * Drives the agent's repository and package services by proxy name through AgentFixture.Call,
 * which returns the parsed JSON answer, or Invoke, which returns the raw HTTP response and is used
 * wherever a refusal is expected. The constructor packs the Shop modules into a temporary folder
 * and copies them into the folder behind StandInAddress, so a folder address and the server
 * address serve the same files. Most tests start with EmptyApplication, point the solution's
 * repository list at one address with UseRepositories, and then install through Install. Results
 * are checked against both the answers and the files written under _root/Store, such as
 * modules.config, the module cache and the per-module override files. Dispose empties the
 * user-level repository list and deletes the temporary root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.SignalR.Client;
using Mimedor.BralaVo.Common;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.Packager.Packaging;
using Xunit;

namespace Mimedor.Agent.Tests;

/// <summary>
/// Asset repositories, browsing, installing and restoring modules and configuring module items,
/// run through the agent with the Shop modules of Modules/ packed by the project's packager into a
/// folder repository and into the server stand-in's folder. Shop.Orders depends on Shop.Base (a
/// Domain designer with a package and metadata to install) and declares a migration at 1.1.0;
/// its 2.0.0-beta is for clients 5.x only.
/// </summary>
[Collection("Agent")]
public class PackageTests : IDisposable
{
    /// <summary>
    /// Proxy names passed to Call and Invoke: the first serves the repository lists and the second
    /// serves searching, installing, uninstalling and restoring.
    /// </summary>
    private const string Repositories = "AssetRepositoryServiceNodeIpcProxy";
    private const string Packages = "LocalPackageManagerServiceNodeIpcProxy";
    /// <summary>
    /// Paging argument for SearchPackages: first page, ten rows, which holds both Shop modules.
    /// </summary>
    private static readonly object Page = new { PageNumber = 1, PageSize = 10 };
    /// <summary>
    /// Installation settings that Install sends on every call, with every asset flag switched on.
    /// </summary>
    private static readonly object AllAssets = new
    {
        EnableFactoryExtensions = true, InstallDesigners = true, InstallTemplateOutputs = true, InstallDesignerMetadata = true, InstallApplicationSettings = true
    };
    private readonly AgentFixture _agent;
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temporary Store, repo
    /// and module cache, and Dispose removes them.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("mimedor-packages-").FullName;
    /// <summary>
    /// Folder repository filled by the constructor. Tests also compare downloaded bytes against its
    /// files and rewrite one of them to trigger the watcher.
    /// </summary>
    private readonly string _repo;

    public PackageTests(AgentFixture agent)
    {
        _agent = agent;
        _ = agent.Server; // the agent's start sets the file system the packager reads through
        // The front end starts the agent with --client-version.
        ClientVersion.SetVersion("4.5.0");
        _repo = Path.Combine(_root, "repo");
        // Writes one .imod per module version into _repo, named id.version.imod (for example
        // Shop.Base.1.0.0.imod and Shop.Orders.1.1.0.imod), and later tests open these files by
        // name. Log discards everything the packager reports.
        PackAll.Run(Path.Combine(AppContext.BaseDirectory, "Modules"), _repo, "Release", null, "bin", new Log());
        // Overwrite is on because the folder belongs to the fixture shared by the Agent
        // collection, so files from an earlier test instance are already there.
        foreach (var file in Directory.GetFiles(_repo))
        {
            File.Copy(file, Path.Combine(agent.StandInFolder, Path.GetFileName(file)), true);
        }
    }

    /// <summary>
    /// Used as a repository address exactly like the folder path _repo, so the same calls run
    /// against both.
    /// </summary>
    private string Server => _agent.StandInAddress;

    /// <summary>
    /// Wait blocks because IDisposable.Dispose is synchronous. The root is deleted last, and that
    /// takes the solution, caches and repo with it.
    /// </summary>
    public void Dispose()
    {
        // No context: only the user's own list is written, emptied for the other tests.
        _agent.Call(Repositories, "UpdateRepositories", [Array.Empty<object>()]).Wait();
        Directory.Delete(_root, true);
    }

    [Fact]
    public async Task Repositories_of_each_context_are_saved_in_their_own_file_and_read_back()
    {
        // Every test builds a fresh solution and application, so the per-context files asserted
        // below start empty.
        var (sln, app) = await EmptyApplication();
        var context = AgentFixture.Context(sln, app);
        // Context 0 is the user's own list, 1 is the solution's list and 2 is the application's
        // list. The assertions below show where each list is stored and when it is read back.
        var sent = new[]
        {
            new { Name = "mine", Address = _repo, IsBuiltIn = false, Context = 0 },
            new { Name = "server", Address = Server, IsBuiltIn = false, Context = 1 },
            new { Name = "app", Address = "../../repo", IsBuiltIn = false, Context = 2 }
        };

        // UpdateRepositories answers with the full merged list after saving, and Rows reduces each
        // entry to its name, resolved address and context.
        var updated = Rows(await _agent.Call(Repositories, "UpdateRepositories", [sent], context));

        // The built-in repository always leads; an application's relative address is resolved
        // against the application's folder.
        Assert.Equal([("https://assets.example/", "https://assets.example/", 0), ("mine", _repo, 0), ("server", Server, 1), ("app", _repo, 2)], updated);
        // Reading the lists back with the same context must give exactly what the update returned,
        // so the save round-trips through the files.
        Assert.Equal(updated, Rows(await _agent.Call(Repositories, "GetRepositories", [], context)));
        // Without a context, only the built-in entry and the user's own entry come back. The
        // solution and application lists are read only for a matching context.
        Assert.Equal(["https://assets.example/", "mine"], Rows(await _agent.Call(Repositories, "GetRepositories", [])).Select(x => x.Name));
        // The solution's list sits beside Store.isln and the application's list sits in the
        // application folder. The application entry is stored with its relative address as
        // written, not as resolved.
        Assert.Contains("server", File.ReadAllText(Path.Combine(_root, "Store", "mimedor.repositories.config")));
        Assert.Contains("../../repo", File.ReadAllText(Path.Combine(_root, "Store", "App", "mimedor.repositories.config")));

        // Two entries with the same address but different names; anonymous types accept a
        // with-expression. Invoke is used because the call is expected to fail.
        var twice = await _agent.Invoke(Repositories, "UpdateRepositories", [new[] { sent[1], sent[1] with { Name = "again" } }], context);
        Assert.Equal(HttpStatusCode.InternalServerError, twice.StatusCode);
        Assert.Contains($"Address '{Server}' is used more than once.", await twice.Content.ReadAsStringAsync());
        // The refused update leaves the saved lists exactly as they were, so the duplicate check
        // runs before anything is written.
        Assert.Equal(updated, Rows(await _agent.Call(Repositories, "GetRepositories", [], context)));

        // Repository answers carry their payload under result, unlike package answers, which
        // Content reads under content.
        static List<(string Name, string FullAddress, int Context)> Rows(JsonElement answer) =>
            answer.GetProperty("result").EnumerateArray()
                .Select(x => (x.GetProperty("name").GetString(), x.GetProperty("fullAddress").GetString(), x.GetProperty("context").GetInt32())).ToList();
    }

    [Fact]
    public async Task A_folder_repository_and_the_stand_in_give_the_same_search_versions_details_and_file()
    {
        // The same assertions run against the folder path and the server address, so both kinds of
        // repository must agree on every answer.
        foreach (var address in new[] { _repo, Server })
        {
            // One row per module at its newest listed version: Shop.Orders appears as 1.1.0, not
            // as 1.0.0 or the prerelease.
            var found = Content(await _agent.Call(Packages, "SearchPackages", [address, "shop", false, false, Page])).GetProperty("data");
            Assert.Equal([("Shop.Base", "1.0.0"), ("Shop.Orders", "1.1.0")], found.EnumerateArray().Select(x => (Text(x, "id"), Text(x, "version"))));
            // Details are asked for the older 1.0.0, whose first dependency is Shop.Base 1.0.0.
            var details = Content(await _agent.Call(Packages, "GetVersionDetails", [address, "Shop.Orders", "1.0.0"]));
            Assert.Equal(("Shop.Base", "1.0.0"), (Text(details.GetProperty("dependencies")[0], "identifier"), Text(details.GetProperty("dependencies")[0], "version")));
            // An unknown id in a batch is dropped rather than failing the call, unlike the single
            // lookup through "*" further down.
            var several = Content(await _agent.Call(Packages, "GetVersionDetailsForMultiple", [address, new[] { new { Id = "Shop.Base", Version = "1.0.0" }, new { Id = "Nope", Version = "1.0.0" } }]));
            Assert.Equal(["Shop.Base"], several.EnumerateArray().Select(x => Text(x, "identifier")));
            // The package comes back as base64 in file and must match the packed file byte for
            // byte.
            var file = Content(await _agent.Call(Packages, "DownloadPackage", [address, "Shop.Base", "1.0.0"])).GetProperty("file").GetBytesFromBase64();
            Assert.Equal(File.ReadAllBytes(Path.Combine(_repo, "Shop.Base.1.0.0.imod")), file);

            // Versions: a prerelease is listed only when asked for, and one outside the client's
            // range only with incompatible ones, marked as such.
            async Task<string> Versions(bool prerelease, bool incompatible) => string.Join(" ",
                Content(await _agent.Call(Packages, "GetVersions", [address, "shop.orders", prerelease, incompatible]))
                    .EnumerateArray().Select(x => Text(x, "version") + (x.GetProperty("isCompatible").GetBoolean() ? "" : "!")));
            // Traced: (false, true) leaves out the prerelease even though incompatible versions
            // are asked for; (true, false) leaves out 2.0.0-beta because 4.5.0 is outside its
            // range; (true, true) lists it first with "!". The lowercase shop.orders still
            // matches, and versions run newest first.
            Assert.Equal(("1.1.0 1.0.0", "1.1.0 1.0.0", "2.0.0-beta! 1.1.0 1.0.0"), (await Versions(false, true), await Versions(true, false), await Versions(true, true)));
        }

        // "*" merges the repositories of the context: none finds nothing, and a module that none
        // holds fails.
        var (sln, app) = await EmptyApplication();
        // The application context has no repositories configured yet, so "*" merges nothing and
        // the search data is empty rather than an error.
        Assert.Empty(Content(await _agent.Call(Packages, "SearchPackages", ["*", "shop", false, false, Page], AgentFixture.Context(sln, app))).GetProperty("data").EnumerateArray());
        // The entry is saved at solution level, and the later call with the application context
        // still finds Shop.Base through it.
        await UseRepositories(sln, Server);
        Assert.Equal("Shop.Base", Text(Content(await _agent.Call(Packages, "GetVersionDetails", ["*", "Shop.Base", "1.0.0"], AgentFixture.Context(sln, app))), "identifier"));
        // Invoke, because "*" over the configured repository fails for a module that no repository
        // holds.
        var missing = await _agent.Invoke(Packages, "GetVersionDetails", ["*", "Nope", "1.0.0"], AgentFixture.Context(sln, app));
        Assert.Contains("Could not find moduleId = 'Nope', version = '1.0.0'", await missing.Content.ReadAsStringAsync());

        // ExtractPackage reads a local .imod path directly, with no repository. Its dependencies
        // use the key packageId, where version details use identifier.
        var extracted = Content(await _agent.Call(Packages, "ExtractPackage", [Path.Combine(_repo, "Shop.Orders.1.1.0.imod")]));
        Assert.Equal(("Shop.Orders", "1.1.0", "Shop.Base"), (Text(extracted, "id"), Text(extracted, "version"), Text(extracted.GetProperty("dependencies")[0], "packageId")));
    }

    [Fact]
    public async Task A_module_installs_with_its_dependency_and_uninstalls_with_it()
    {
        var (sln, app) = await EmptyApplication();
        var context = AgentFixture.Context(sln, app);
        await UseRepositories(sln, Server);

        // The install names _repo as its repository while the solution's list points at the server
        // address; both hold the same files.
        var changes = await Install(context, app, "Shop.Orders", _repo);

        // The change list has one row per installed module, with the dependency Shop.Base first
        // and both at 1.0.0.
        Assert.Equal([("Shop.Base", "1.0.0"), ("Shop.Orders", "1.0.0")], changes.EnumerateArray().Select(x => (Text(x, "id"), Text(x, "toVersion"))));
        Assert.Equal(["Shop.Base", "Shop.Orders"], Installed());
        // Installing Shop.Base writes its Domain designer into the application's metadata: the
        // designer config points at the package file, and the package config carries the include.
        var domain = Path.Combine(_root, "Store", "App", "Mimedor.Metadata", "Domain");
        Assert.Contains("Shop/Shop.pkg.config", File.ReadAllText(Path.Combine(domain, "Domain.designer.config")));
        Assert.Contains("include=\"Entities\"", File.ReadAllText(Path.Combine(domain, "Shop", "Shop.pkg.config")));

        // The dependency queries see Shop.Orders resting on Shop.Base.
        async Task<IEnumerable<string>> Ids(string method, string module) =>
            Content(await _agent.Call(Packages, method, [new[] { app }, new[] { module }], context)).EnumerateArray().Select(x => Text(x, "id"));
        Assert.Equal(["Shop.Orders"], await Ids("GetPackagesThatDependOn", "Shop.Base"));
        // Shop.Base depends on nothing and no other module needs it, so it can go with
        // Shop.Orders. Asking the same for Shop.Base gives nothing.
        Assert.Equal(["Shop.Base"], await Ids("GetDependenciesSafeToUninstall", "Shop.Orders"));
        Assert.Empty(await Ids("GetDependenciesSafeToUninstall", "Shop.Base"));
        // This query answers with bare application id strings rather than module objects.
        Assert.Equal([app], Content(await _agent.Call(Packages, "GetApplicationsUsingModules", [new[] { new { Id = "Shop.Base", Version = "1.0.0" } }], context)).EnumerateArray().Select(x => x.GetString()));
        Assert.Equal(["Shop.Base", "Shop.Orders"], Content(await _agent.Call(Packages, "SearchInstalledPackages", [new[] { app }, "shop"], context)).EnumerateArray().Select(x => Text(x, "id")));

        // A rewritten module file in a watched folder repository is reported for the application.
        var updated = new TaskCompletionSource<JsonElement>();
        // The hub is connected before watching starts and before the write, so the message cannot
        // arrive unheard.
        await using var hub = await _agent.ConnectHub();
        hub.On<string, JsonElement>("Receive", (name, payload) =>
        {
            if (name == "AssetRepositoryModuleUpdatedEventMessage") updated.TrySetResult(payload);
        });
        // Switches the solution to the folder repository, since the watcher looks at a folder.
        await UseRepositories(sln, _repo);
        await _agent.Call(Repositories, "WatchRepositories", [], context);
        // Writes the file's own bytes back. The content is unchanged, and the write alone is
        // enough to raise the update message.
        File.WriteAllBytes(Path.Combine(_repo, "Shop.Base.1.0.0.imod"), File.ReadAllBytes(Path.Combine(_repo, "Shop.Base.1.0.0.imod")));
        // Fails the test with a timeout if no update message arrives within ten seconds.
        var message = await updated.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal((app, "Shop.Base", "1.0.0"), (message.GetProperty("applicationIds")[0].GetString(), Text(message, "moduleId"), Text(message, "moduleVersion")));

        // Shop.Base alone is refused while Shop.Orders needs it; with its dependencies Shop.Orders
        // takes Shop.Base along, and the designer goes with it.
        await _agent.Invoke(Packages, "UninstallPackage", [app, new { ModuleIds = new[] { "Shop.Base" }, RemoveDependencies = false, ForceUninstall = false }], context);
        Assert.Equal(["Shop.Base", "Shop.Orders"], Installed());
        var removed = Content(await _agent.Call(Packages, "UninstallPackage", [app, new { ModuleIds = new[] { "Shop.Orders" }, RemoveDependencies = true, ForceUninstall = false }], context));
        // The module asked for is removed first and its dependency after it.
        Assert.Equal(["Shop.Orders", "Shop.Base"], removed.EnumerateArray().Select(x => Text(x, "id")));
        Assert.Empty(Installed());
        // The application config no longer holds the Domain designer's metadata location, so
        // removing Shop.Base removed its designer.
        Assert.DoesNotContain("Domain", File.ReadAllText(Path.Combine(_root, "Store", "App", "App.application.config")));
    }

    [Fact]
    public async Task A_template_output_no_role_takes_is_left_unassigned_and_marks_its_designer_in_error()
    {
        var (sln, app) = await EmptyApplication();
        var store = Path.Combine(_root, "Store");
        var outputs = Path.Combine(store, "App", "Mimedor.Metadata", "Outputs");
        // An output designer whose settings name the template output type only by name, as
        // designers without a templateOutputTypeId do.
        AgentFixture.Write(Path.Combine(store, ".mimedor", "modules", "Test.Outputs.1.0.0", "Test.Outputs.1.0.0.imodspec"),
            """<package><id>Test.Outputs</id><version>1.0.0</version><index><entry type="designer-settings" id="outputs-settings" name="Outputs" location="Outputs.designer.settings" /></index></package>""");
        AgentFixture.Write(Path.Combine(store, ".mimedor", "modules", "Test.Outputs.1.0.0", "Outputs.designer.settings"),
            """<settings version="3.1.0"><id>outputs-settings</id><name>Outputs</name><elementSettings><elementSetting specializationType="Role" specializationTypeId="role" /><elementSetting specializationType="Template Output" specializationTypeId="template-output" /></elementSettings></settings>""");
        AgentFixture.Write(Path.Combine(store, "App", "modules.config"), """<modules><module moduleId="Test.Outputs" version="1.0.0" /></modules>""");
        // The application's Outputs designer refers to the module's designer settings by module
        // and name, and holds the single package "site" that outputs land in.
        AgentFixture.Write(Path.Combine(outputs, "Outputs.designer.config"),
            """<config><id>outputs</id><name>Outputs</name><outputConfiguration /><designerReferences><designerReference id="outputs-settings" name="Outputs" module="Test.Outputs" /></designerReferences><packageReferences><packageReference packageId="site"><path>Site/Site.pkg.config</path></packageReference></packageReferences></config>""");
        AgentFixture.Write(Path.Combine(outputs, "Site", "Site.pkg.config"), """<package id="site"><name>Site</name></package>""");
        var config = Path.Combine(store, "App", "App.application.config");
        // Registers the designer by replacing the empty metadata element that
        // CreateEmptyApplication writes. If that text were absent, Replace would change nothing.
        File.WriteAllText(config, File.ReadAllText(config).Replace("<metadata />",
            """<metadata><location id="outputs" name="Outputs" location="Mimedor.Metadata/Outputs/Outputs.designer.config" /></metadata>"""));
        // Set by the first DesignerErrorStatusChangedEvent only.
        var status = new TaskCompletionSource<JsonElement>();
        await using var hub = await _agent.ConnectHub();
        hub.On<string, JsonElement>("Receive", (name, payload) =>
        {
            if (name == "DesignerErrorStatusChangedEvent") status.TrySetResult(payload);
        });
        await UseRepositories(sln, _repo);

        // Installing Shop.Base brings its Shop.Base.Entity template output into the Outputs
        // designer's Site package.
        await Install(AgentFixture.Context(sln, app), app, "Shop.Base", _repo);

        // No role is named Domain or Default, so the Shop.Base.Entity output waits unassigned.
        Assert.Contains("<name>Shop.Base.Entity</name>", File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(outputs, "Site", "Elements", "Template Output")))));
        // The error status reported for designer "outputs" must be hasErrors true.
        var changed = await status.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(("outputs", true), (Text(changed, "designerId"), changed.GetProperty("hasErrors").GetBoolean()));
    }

    [Fact]
    public async Task A_module_whose_dependency_no_repository_holds_is_not_installed()
    {
        var (sln, app) = await EmptyApplication();
        // This folder holds Shop.Orders 1.0.0 but not Shop.Base, so the dependency cannot be
        // resolved.
        var lonely = Directory.CreateDirectory(Path.Combine(_root, "lonely")).FullName;
        File.Copy(Path.Combine(_repo, "Shop.Orders.1.0.0.imod"), Path.Combine(lonely, "Shop.Orders.1.0.0.imod"));
        await UseRepositories(sln, lonely);

        // The change list is empty and nothing is written, not even Shop.Orders itself, so the
        // install is all or nothing.
        Assert.Empty((await Install(AgentFixture.Context(sln, app), app, "Shop.Orders", lonely)).EnumerateArray());
        Assert.Empty(Installed());
    }

    [Fact]
    public async Task Restoring_brings_back_a_deleted_cache_and_a_cached_module_missing_a_file()
    {
        var (sln, app) = await EmptyApplication();
        var context = AgentFixture.Context(sln, app);
        await UseRepositories(sln, Server);
        await Install(context, app, "Shop.Orders", Server);
        // The cache sits under Store/.mimedor/modules, with one folder per id.version.
        var cache = Path.Combine(_root, "Store", ".mimedor", "modules");
        var designer = Path.Combine(cache, "Shop.Base.1.0.0", "designer", "Domain.designer.config");

        // Two damage cases: the whole Shop.Orders entry deleted, and a single designer file
        // removed from Shop.Base.
        Directory.Delete(Path.Combine(cache, "Shop.Orders.1.0.0"), true);
        File.Delete(designer);
        // RestoreAll answers true when every module of the application came back.
        Assert.True(Content(await _agent.Call(Packages, "RestoreAll", [app], context)).GetBoolean());

        Assert.True(File.Exists(Path.Combine(cache, "Shop.Orders.1.0.0", "Shop.Orders.1.0.0.imodspec")));
        Assert.True(File.Exists(designer));

        // Found in no repository, a deleted module stays missing and the restore says so.
        await UseRepositories(sln, _root);
        Directory.Delete(cache, true);
        // With the whole cache gone and nothing found, the restore answers false and creates no
        // folder for Shop.Base.
        Assert.False(Content(await _agent.Call(Packages, "RestoreAll", [app], context)).GetBoolean());
        Assert.False(Directory.Exists(Path.Combine(cache, "Shop.Base.1.0.0")));
    }

    [Fact]
    public async Task Toggling_and_configuring_a_module_item_keep_only_what_differs_from_the_module()
    {
        var (sln, app) = await EmptyApplication();
        var context = AgentFixture.Context(sln, app);
        await UseRepositories(sln, Server);
        await Install(context, app, "Shop.Base", Server);
        // The item is addressed by application, module, item type and item id. The same values
        // feed both the toggle and Configure.
        var item = new { ApplicationId = app, ModuleId = "Shop.Base", ItemType = 0, ItemId = "Shop.Base.Entity" };
        // Per-module override file in the application folder, read by Overrides as key=value
        // pairs.
        var file = Path.Combine(_root, "Store", "App", "Mimedor.Modules.Config", "Shop.Base.module.config");

        // Disabling writes only the IsEnabled=False entry; none of the template's values are
        // copied.
        await _agent.Call("ModuleConfigurationServiceNodeIpcProxy", "ToggleModuleItemEnabled", [new { item.ApplicationId, item.ModuleId, item.ItemType, item.ItemId, IsEnabled = false }], context);
        Assert.Equal(["IsEnabled=False"], Overrides());

        // Target Role keeps the module's own value, so only the suffix and the switch back on are
        // kept - the latter by dropping the IsEnabled override.
        (await Configure(true, ("Suffix", "Model"), ("Target Role", "Domain"))).EnsureSuccessStatusCode();
        // The Target Role pair is dropped because it equals the module's value, and the IsEnabled
        // entry is gone because true is the module's state.
        Assert.Equal(["Suffix=Model"], Overrides());
        // [0] is the entry for the single application passed.
        var details = Content(await _agent.Call(Packages, "GetInstalledPackageDetails", [new[] { app }, "Shop.Base"], context))[0];
        var template = details.GetProperty("packageOverrides").GetProperty("templates")[0];
        Assert.True(details.GetProperty("isCompatible").GetBoolean());
        Assert.True(template.GetProperty("isEnabled").GetBoolean());
        // The fourth override of the template shows its module default Entity beside the stored
        // value Model.
        Assert.Equal(("Entity", "Model"), (Text(template.GetProperty("overrides")[3], "default"), Text(template.GetProperty("overrides")[3], "value")));

        // A key the template doesn't have is refused before anything is written.
        var unknown = await Configure(false, ("Prefix", "X"));
        Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
        // The message is LINQ's failure text from a First lookup, so the unknown key throws before
        // the override file is touched.
        Assert.Contains("Sequence contains no matching element", await unknown.Content.ReadAsStringAsync());
        Assert.Equal(["Suffix=Model"], Overrides());

        // Uses Invoke so that refused calls return a response instead of throwing.
        Task<HttpResponseMessage> Configure(bool enabled, params (string Key, string Value)[] overrides) =>
            _agent.Invoke("ModuleConfigurationServiceNodeIpcProxy", "ConfigureModuleItem", [new
            {
                item.ApplicationId, item.ModuleId, item.ItemType, item.ItemId, IsEnabled = enabled,
                Overrides = overrides.Select(x => new { x.Key, x.Value }).ToArray()
            }], context);

        // Each add element is rendered as key=value in file order.
        IEnumerable<string> Overrides() =>
            XDocument.Load(file).Descendants("add").Select(x => $"{x.Attribute("key")!.Value}={x.Attribute("value")!.Value}");
    }

    /// <summary>
    /// Creates Store/Store.isln and Store/App/App.application.config under _root and returns the
    /// new application's id from output.id. Both tests' file paths rely on this layout.
    /// </summary>
    private async Task<(string Solution, string Application)> EmptyApplication()
    {
        var sln = Path.Combine(_root, "Store", "Store.isln");
        await _agent.Call("SolutionServiceNodeIpcProxy", "CreateSolution", [new { AbsolutePath = sln, Name = "Store" }]);
        var created = await _agent.Call("LocalApplicationTemplateServiceNodeIpcProxy", "CreateEmptyApplication", [new
        {
            Name = "App", Icon = new { Source = "rocket", Type = 2 }, RelativeOutputLocation = "../src", SolutionFilePath = sln,
            ApplicationFilePath = Path.Combine(_root, "Store", "App", "App.application.config")
        }]);
        return (sln, created.GetProperty("output").GetProperty("id").GetString());
    }

    /// <summary>
    /// Replaces the solution's list with a single entry named repo. The context holds only the
    /// solution, so the list lands in the solution's file.
    /// </summary>
    private Task UseRepositories(string sln, string address) =>
        _agent.Call(Repositories, "UpdateRepositories", [new[] { new { Name = "repo", Address = address, IsBuiltIn = false, Context = 1 } }], AgentFixture.Context(sln));

    /// <summary>
    /// Always requests version 1.0.0, so Shop.Orders installs at 1.0.0 even though 1.1.0 exists.
    /// </summary>
    private async Task<JsonElement> Install(Dictionary<string, string> context, string app, string module, string repository) =>
        Content(await _agent.Call(Packages, "InstallPackage", [app, new { PackageId = module, Version = "1.0.0", Repository = repository, InstallationSettings = AllAssets }], context));

    /// <summary>
    /// Ids of the modules recorded in the application's modules.config, in file order.
    /// </summary>
    private IEnumerable<string> Installed() =>
        XDocument.Load(Path.Combine(_root, "Store", "App", "modules.config")).Root!.Elements().Select(x => x.Attribute("moduleId")!.Value);

    /// <summary>
    /// Package answers carry their payload under content.
    /// </summary>
    private static JsonElement Content(JsonElement answer) => answer.GetProperty("content");

    private static string Text(JsonElement element, string name) => element.GetProperty(name).GetString();

    /// <summary>
    /// Passed to the packager; every method discards its input.
    /// </summary>
    private class Log : ILog
    {
        public void Debug(string message) { }
        public void Info(string message) { }
        public void Warning(string message) { }
        public void Failure(string exceptionMessage) { }
        public void Failure(Exception exception) { }
    }
}
