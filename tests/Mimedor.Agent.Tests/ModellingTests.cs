/*
 * Drives the agent's modeller, metadata search and file watcher services through the fixture's
 * Call and Invoke helpers. Each test starts from a fresh temporary solution built by Shop. Shop
 * creates the solution and application through the agent, copies the Shop and Test.Module folders
 * from the test output, and patches the application config so it lists the Domain designer. Model
 * then builds the two-package PackageDto array that the tests save with SaveModel. Work the agent
 * does outside the request, such as hub messages and re-indexing, is awaited by polling with Until
 * rather than asserted at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace Mimedor.Agent.Tests;

/// <summary>
/// Modelling, metadata search and file watching, run through the agent against a solution and
/// application the agent makes, with the Domain designer and its installed module laid in.
/// </summary>
[Collection("Agent")]
public class ModellingTests
{
    /// <summary>
    /// Service names passed as the first argument of Call and Invoke, one each for modelling,
    /// search and file watching.
    /// </summary>
    private const string Modeler = "ModelerManagementServiceNodeIpcProxy";
    private const string Search = "SearchMetadataServiceNodeIpcProxy";
    private const string Watcher = "FileWatcherServiceNodeIpcProxy";
    /// <summary>
    /// Designer id, written into the application config by Shop and passed to every designer-level
    /// call.
    /// </summary>
    private const string Designer = "5c1b2f0e-8a1d-4e55-9d3b-2f6a7c0e9b11";
    /// <summary>
    /// Specialization type id that Package gives every package, and that
    /// GetDefaultPackageDependencies and CreatePackage are asked about.
    /// </summary>
    private const string PackageType = "1a824508-4623-45d9-accc-f572091ade5a";
    /// <summary>
    /// Package id expected as the module's default dependency and then loaded by id in the designer
    /// test.
    /// </summary>
    private const string Sample = "9f0e3a36-2c55-4bd4-8f0c-3f2d6c7d1b22";
    /// <summary>
    /// Package ids of Customers and Orders; Model also uses them as the ParentFolderId of each
    /// package's classes.
    /// </summary>
    private const string Customers = "a0000000-0000-0000-0000-0000000000c1";
    private const string Orders = "a0000000-0000-0000-0000-0000000000c2";
    /// <summary>
    /// Customer class id, reused as the attribute's parent, the association's target type, a search
    /// term and the model id in the output log.
    /// </summary>
    private const string Customer = "e0000000-0000-0000-0000-000000000001";
    /// <summary>
    /// Type id of the Name attribute; the search test expects that attribute to be its only usage.
    /// </summary>
    private const string StringType = "e0000000-0000-0000-0000-000000000009";
    /// <summary>
    /// Shared by every test in the Agent collection, so each test isolates itself with its own temp
    /// folder and unique subscription identifiers.
    /// </summary>
    private readonly AgentFixture _agent;

    public ModellingTests(AgentFixture agent) => _agent = agent;

    [Fact]
    public async Task A_saved_model_loads_back_exports_and_tells_hub_clients()
    {
        var (sln, app, domain) = await Shop();
        // Hub callbacks run off the test thread, hence a concurrent queue.
        var updated = new ConcurrentQueue<string>();
        await using var hub = await _agent.ConnectHub();
        // The handler is registered before SaveModel, so update messages sent during the save are
        // not missed.
        hub.On<string, JsonElement>("Receive", (name, payload) =>
        {
            if (name == "PackageUpdatedMessage") updated.Enqueue(payload.GetProperty("package").GetProperty("name").GetString());
        });

        // Arguments are application id, designer id and the package array; Context(sln) supplies
        // the solution headers.
        Assert.True((await _agent.Call(Modeler, "SaveModel", [app, Designer, Model(domain)], AgentFixture.Context(sln))).GetProperty("result").GetBoolean());

        // Loads by name and absolute path, the same path Package built, e.g.
        // {domain}/Customers/Customers.pkg.config.
        var customers = await Load(sln, app, "Customers", $"{domain}/Customers/Customers.pkg.config");
        var customer = customers.GetProperty("classes").EnumerateArray().Single();
        Assert.Equal(("Customer", "Audited"), (customer.GetProperty("name").GetString(), customer.GetProperty("stereotypes")[0].GetProperty("name").GetString()));
        // childElements[0] is the Name attribute, whose type reference must come back unchanged.
        Assert.Equal(StringType, customer.GetProperty("childElements")[0].GetProperty("typeReference").GetProperty("typeId").GetString());
        var orders = await Load(sln, app, "Orders", $"{domain}/Orders/Orders.pkg.config");
        // The association lives in Orders, and its target end points at the Customer class in the
        // other package.
        Assert.Equal(Customer, orders.GetProperty("associations")[0].GetProperty("targetEnd").GetProperty("typeReference").GetProperty("typeId").GetString());
        var model = (await _agent.Call(Modeler, "LoadModelV2", [app, Designer], AgentFixture.Context(sln))).GetProperty("result");
        // Names are ordered before comparing, so the test does not depend on the order the agent
        // returns.
        Assert.Equal(new[] { "Customers", "Orders" }, model.GetProperty("packageReferences").EnumerateArray().Select(x => x.GetProperty("name").GetString()).Order());
        // PackageUpdatedMessage arrives after the save returns, so the test polls for one per
        // saved package.
        await Until(() => updated.Contains("Customers") && updated.Contains("Orders"));

        // Children sorted by type, then by hand, keep their order in the installer document.
        var export = (await _agent.Call(Modeler, "ExportModel", [Designer, Model(domain, sortChildren: 1)], AgentFixture.Context(sln))).GetProperty("result").GetString();
        // The export comes back as an XML string rather than JSON.
        Assert.StartsWith("<settings", export);
        Assert.Contains("<name>Customer</name>", export);
    }

    [Fact]
    public async Task Saved_elements_are_found_by_text_by_id_and_by_usage_and_a_changed_package_is_indexed_again()
    {
        var (sln, app, domain) = await Shop();
        var context = AgentFixture.Context(sln);
        // The save's result is not checked here; the first test covers it.
        await _agent.Call(Modeler, "SaveModel", [app, Designer, Model(domain)], context);

        var stats = (await _agent.Call(Search, "LoadCurrentSolutionMetadata", [], context)).GetProperty("argument");
        // Worked counts: three elements (Customer, its Name attribute, PurchaseOrder), one
        // association and two packages.
        Assert.Equal((3, 1, 2), (stats.GetProperty("noOfElements").GetInt32(), stats.GetProperty("noOfAssociations").GetInt32(), stats.GetProperty("noOfPackages").GetInt32()));
        // A name prefix is enough: "Purch" finds PurchaseOrder.
        Assert.Equal("e0000000-0000-0000-0000-000000000003", Single(await Find(sln, "Purch")).GetProperty("elementId").GetString());
        // Text after the prefix, here " (", still finds the same single element.
        Assert.Equal("e0000000-0000-0000-0000-000000000003", Single(await Find(sln, "Purch (")).GetProperty("elementId").GetString());
        // A search that matches nothing gives an empty array rather than failing.
        Assert.Equal(0, (await Find(sln, "::")).GetArrayLength());
        // Searching by an element id finds that element; its location is the package name and its
        // icon source comes back too.
        var byId = Single(await Find(sln, Customer));
        Assert.Equal(("Customers", "square"), (byId.GetProperty("location").GetString(), byId.GetProperty("icon").GetProperty("source").GetString()));
        // The second argument is sent as null.
        var usages = (await _agent.Call(Search, "FindUsagesOfType", [StringType, null], context)).GetProperty("argument");
        Assert.Equal("e0000000-0000-0000-0000-000000000002", Single(usages).GetProperty("elementId").GetString());

        // Saving again with one more class in Orders must make the search index pick it up without
        // a reload call.
        await _agent.Call(Modeler, "SaveModel", [app, Designer, Model(domain, extraClass: "Invoice")], context);
        // Re-indexing happens after a quiet period, so the async overload polls until Invoice
        // turns up.
        await Until(async () => (await Find(sln, "Invoice")).GetArrayLength() == 1);

        await _agent.Call(Search, "ClearCache", [], context);
        // After ClearCache the same id search finds nothing, so SearchMetadata alone does not
        // reload the index.
        Assert.Equal(0, (await Find(sln, Customer)).GetArrayLength());
    }

    [Fact]
    public async Task A_change_under_a_watched_folder_or_to_the_output_log_reaches_hub_clients_until_unsubscribed()
    {
        var (sln, app, domain) = await Shop();
        var changes = new ConcurrentQueue<(string Name, string File)>();
        await using var hub = await _agent.ConnectHub();
        hub.On<string, JsonElement>("Receive", (name, payload) =>
        {
            if (name == "FileChangeOutputMessage") changes.Enqueue((payload.GetProperty("name").GetString(), payload.GetProperty("fileName").GetString()));
        });
        // Random identifiers keep these subscriptions apart from any others on the shared agent;
        // they come back as the message name.
        var package = $"package-{Guid.NewGuid()}";
        var log = $"log-{Guid.NewGuid()}";
        // Watches the Domain folder under the package identifier.
        await _agent.Call(Watcher, "SubscribePackage", [new { FolderPath = domain, UniqueIdentifier = package }], AgentFixture.Context(sln));
        // Watches the application's metadata-to-output correlation log under the log identifier.
        await _agent.Call(Watcher, "SubscribeToMetadataFileCorrelations", [new { ApplicationId = app, UniqueIdentifier = log }], AgentFixture.Context(sln));

        // The .txt write and the same-content rewrite of the .config file are the negatives;
        // Extra.xml is the change that must be reported.
        File.WriteAllText($"{domain}/notes.txt", "not a package file");
        File.WriteAllText($"{domain}/Domain.designer.config", File.ReadAllText($"{domain}/Domain.designer.config"));
        File.WriteAllText($"{domain}/Extra.xml", "<x/>");
        // domain is {dir}/Shop/Mimedor.Metadata/Domain, so ../../ resolves to {dir}/Shop and the
        // log goes to {dir}/Shop/.mimedor/output-log.xml.
        File.WriteAllText($"{domain}/../../.mimedor/output-log.xml", $"<outputLog><files><file relativePath=\"src/Customer.cs\"><models><model id=\"{Customer}\" locationType=\"Line\" locationValue=\"12\" /></models></file></files></outputLog>");
        await Until(() => changes.Contains((package, $"{domain}/Extra.xml")) && changes.Any(x => x.Name == log));
        // Checked only after the wanted messages arrived, so the negatives have had the same time
        // to appear.
        Assert.DoesNotContain(changes, x => x.File.EndsWith(".txt") || x.File.EndsWith(".config"));
        var correlation = Single((await _agent.Call(Modeler, "GetMetadataOutputFileCorrelations", [app], AgentFixture.Context(sln))).GetProperty("result").GetProperty("items"));
        Assert.Equal((Customer, "src/Customer.cs", "12"), (correlation.GetProperty("modelId").GetString(),
            correlation.GetProperty("files")[0].GetProperty("relativePath").GetString(), correlation.GetProperty("files")[0].GetProperty("locationValue").GetString()));

        await _agent.Call(Watcher, "Unsubscribe", [new { UniqueIdentifier = package }], AgentFixture.Context(sln));
        File.WriteAllText($"{domain}/Late.xml", "<x/>");
        // An absence cannot be polled for, so a fixed one-second wait gives a late event time to
        // show up.
        await Task.Delay(1000);
        Assert.DoesNotContain(changes, x => x.File.EndsWith("Late.xml"));
    }

    [Fact]
    public async Task Two_packages_on_one_path_are_refused_and_a_renamed_package_moves_to_its_new_folder()
    {
        var (sln, app, domain) = await Shop();
        // Context with both solution and application headers, unlike the tests above.
        var context = AgentFixture.Context(sln, app);
        var clash = Model(domain);
        // Customers is pointed at Orders' path, written with backslashes; the refusal shows the
        // clash is found despite the mixed separators.
        clash[0] = clash[0] with { AbsolutePath = $"{domain}\\Orders\\Orders.pkg.config" };

        var refused = await _agent.Invoke(Modeler, "SaveModel", [app, Designer, clash], context);
        Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
        Assert.Contains("Cannot save two packages over the same location", await refused.Content.ReadAsStringAsync());
        // Nothing is written when the save is refused, not even the Orders folder.
        Assert.False(Directory.Exists($"{domain}/Orders"));

        // A normal save first, so the Customers folder exists to be moved.
        await _agent.Call(Modeler, "SaveModel", [app, Designer, Model(domain)], context);
        var renamed = Model(domain);
        // PreviousPath names the old location, which is how the agent knows this is a rename and
        // not a new package.
        renamed[0] = renamed[0] with { Name = "People", AbsolutePath = $"{domain}/People/People.pkg.config", PreviousPath = $"{domain}/Customers/Customers.pkg.config" };
        Assert.True((await _agent.Call(Modeler, "SaveModel", [app, Designer, renamed], context)).GetProperty("result").GetBoolean());

        Assert.False(Directory.Exists($"{domain}/Customers"));
        // The Customer class is the one file moved under People/Elements/Class.
        Assert.Single(Directory.GetFiles($"{domain}/People/Elements/Class"));
        var config = (await _agent.Call(Modeler, "LoadConfig", [app, Designer], context)).GetProperty("result");
        // The designer config's package references now list the new path.
        Assert.Contains($"{domain}/People/People.pkg.config", config.GetProperty("packageReferences").EnumerateArray().Select(x => x.GetString()));
    }

    [Fact]
    public async Task The_designer_reads_its_settings_and_module_packages_and_creates_packages_and_models()
    {
        var (sln, app, domain) = await Shop();
        var context = AgentFixture.Context(sln, app);

        // The name comes from the location element Shop wrote into the application config.
        Assert.Equal("Domain", (await _agent.Call(Modeler, "LoadConfig", [app, Designer], context)).GetProperty("result").GetProperty("name").GetString());
        var settings = (await _agent.Call(Modeler, "LoadSettings", [app, Designer], context)).GetProperty("result");
        Assert.Equal("Domain Package", settings.GetProperty("packageSettings")[0].GetProperty("specializationType").GetString());
        // The installed module supplies exactly one default package for PackageType.
        var dependency = Single((await _agent.Call(Modeler, "GetDefaultPackageDependencies", [Designer, PackageType], context)).GetProperty("result"));
        Assert.Equal((Sample, "Test.Module"), (dependency.GetProperty("packageId").GetString(), dependency.GetProperty("module").GetString()));
        // Loads a module package by id and module rather than by path.
        var sample = (await _agent.Call(Modeler, "LoadPackage", [new { PackageId = Sample, Name = "Sample", Module = "Test.Module" }, app], context)).GetProperty("result");
        Assert.Equal("Sample", sample.GetProperty("name").GetString());

        await _agent.Call(Modeler, "CreatePackage", [Designer, new { SpecializationTypeId = PackageType, Name = "Billing" }], context);
        // Resolves to {dir}/Shop/Mimedor.Metadata/Services, a sibling of Domain.
        await _agent.Call(Modeler, "CreateModel", [$"{domain}/../Services/Services.designer.config"], context);

        var lookup = (await _agent.Call(Modeler, "LookupPackages", [app], context)).GetProperty("result").EnumerateArray()
            .ToDictionary(x => x.GetProperty("name").GetString(), x => (x.GetProperty("packageType").GetString(), x.GetProperty("source").GetString()));
        // Billing's source is the application name, Shop; Sample's is its module.
        Assert.Equal(new Dictionary<string, (string, string)> { ["Billing"] = ("Domain Package", "Shop"), ["Sample"] = ("Domain Package", "Test.Module") }, lookup);
        Assert.Contains("<name>Services</name>", File.ReadAllText($"{domain}/../Services/Services.designer.config"));
        // An unknown designer id fails, with its id named in the error text.
        var unknown = await _agent.Invoke(Modeler, "LoadConfig", [app, "Nope"], context);
        Assert.Contains("Designer [Id: Nope] does not exist", await unknown.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Makes a solution and an empty application through the agent, then lays in the Domain
    /// designer and Test.Module as installing the module leaves them.
    /// </summary>
    private async Task<(string Sln, string App, string Domain)> Shop()
    {
        // Forward slashes throughout, so paths built here match the paths the asserts compare
        // against.
        var dir = Directory.CreateTempSubdirectory().FullName.Replace('\\', '/');
        var sln = $"{dir}/Demo.isln";
        // No context headers: no solution is open yet.
        await _agent.Call("SolutionServiceNodeIpcProxy", "CreateSolution", [new { AbsolutePath = sln, Name = "Demo" }]);
        var app = (await _agent.Call("LocalApplicationTemplateServiceNodeIpcProxy", "CreateEmptyApplication", [new
        {
            Name = "Shop", Icon = new { Type = 0, Source = "cube" }, RelativeOutputLocation = "..",
            SolutionFilePath = sln, ApplicationFilePath = $"{dir}/Shop/Shop.application.config"
        }])).GetProperty("output").GetProperty("id").GetString();
        // Copied after the application is made, overwriting the files CreateEmptyApplication
        // wrote.
        Copy("Shop", $"{dir}/Shop");
        Copy("Test.Module.1.0.0", $"{dir}/.mimedor/modules/Test.Module.1.0.0");
        var config = $"{dir}/Shop/Shop.application.config";
        // Relies on the copied config holding a literal <metadata /> element; without it Replace
        // changes nothing and no designer is registered.
        File.WriteAllText(config, File.ReadAllText(config).Replace("<metadata />",
            $"<metadata><location id=\"{Designer}\" name=\"Domain\" location=\"Mimedor.Metadata/Domain/Domain.designer.config\" /></metadata>"));
        return (sln, app, $"{dir}/Shop/Mimedor.Metadata/Domain");
    }

    private static void Copy(string from, string to)
    {
        // Fixture folders are read from the Modelling folder beside the test binaries.
        var source = Path.Combine(AppContext.BaseDirectory, "Modelling", from);
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            // Keeps each file's path relative to the source folder, creating subfolders as needed
            // and overwriting existing files.
            var target = Path.Combine(to, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, true);
        }
    }

    /// <summary>
    /// Customers holds a stereotyped Customer with a typed attribute; Orders holds PurchaseOrder,
    /// an association to Customer and, when asked, one more class.
    /// </summary>
    private static PackageDto[] Model(string domain, int? sortChildren = null, string extraClass = null)
    {
        // The attribute is parented by the Customer class id, not by a package id.
        var attribute = Class("e0000000-0000-0000-0000-000000000002", "Name", Customer) with { SpecializationType = "Attribute", TypeReference = new { TypeId = StringType, GenericTypeParameters = Array.Empty<object>() } };
        var customer = Class(Customer, "Customer", Customers) with { SortChildren = sortChildren, ChildElements = [attribute], Stereotypes = [new { DefinitionId = "5d000000-0000-0000-0000-000000000001", Name = "Audited" }] };
        // Each end's id is derived from its name, e.g. "Orders-end".
        object End(string name, string type, bool navigable) => new { Id = $"{name}-end", Name = name, SpecializationType = "Association End", TypeReference = new { TypeId = type, IsNavigable = navigable, GenericTypeParameters = Array.Empty<object>() }, ChildElements = Array.Empty<object>() };
        // The PurchaseOrder end is not navigable; the Customer end is, and the load test reads
        // that end's type.
        var association = new { Id = "a5000000-0000-0000-0000-000000000001", AssociationType = "Association", SourceEnd = End("Orders", "e0000000-0000-0000-0000-000000000003", false), TargetEnd = End("Customer", Customer, true) };
        // With extraClass set, Orders gets a second class with id ...0004 under the given name.
        ElementDto[] orders = extraClass == null
            ? [Class("e0000000-0000-0000-0000-000000000003", "PurchaseOrder", Orders)]
            : [Class("e0000000-0000-0000-0000-000000000003", "PurchaseOrder", Orders), Class("e0000000-0000-0000-0000-000000000004", extraClass, Orders)];
        // Only Orders carries the association; Customers keeps the empty array Package gives it.
        return [Package(domain, Customers, "Customers", [customer]), Package(domain, Orders, "Orders", orders) with { Associations = [association] }];
    }

    /// <summary>
    /// Path is {domain}/{name}/{name}.pkg.config, PreviousPath is null and associations are empty
    /// until a with expression sets them.
    /// </summary>
    private static PackageDto Package(string domain, string id, string name, ElementDto[] classes) =>
        new(id, name, "Domain Package", PackageType, $"{domain}/{name}/{name}.pkg.config", null, classes, []);

    /// <summary>
    /// Every class shares one specialization type id and starts with no sort order, type reference,
    /// children or stereotypes.
    /// </summary>
    private static ElementDto Class(string id, string name, string parent) =>
        new(id, name, "Class", "04e12b51-ed12-42a3-9667-a6aa81bb6d10", parent, null, null, [], []);

    /// <summary>
    /// A record, so tests can change copies with with expressions; References and Metadata default
    /// to empty arrays without being set.
    /// </summary>
    private record PackageDto(string Id, string Name, string SpecializationType, string SpecializationTypeId, string AbsolutePath, string PreviousPath, ElementDto[] Classes, object[] Associations)
    {
        public object[] References { get; init; } = [];
        public object[] Metadata { get; init; } = [];
    }

    private record ElementDto(string Id, string Name, string SpecializationType, string SpecializationTypeId, string ParentFolderId, int? SortChildren, object TypeReference, ElementDto[] ChildElements, object[] Stereotypes);

    private async Task<JsonElement> Load(string sln, string app, string name, string path) =>
        (await _agent.Call(Modeler, "LoadPackage", [new { Name = name, AbsolutePath = path }, app], AgentFixture.Context(sln))).GetProperty("result");

    /// <summary>
    /// The search service puts its answer under "argument", not "result".
    /// </summary>
    private async Task<JsonElement> Find(string sln, string text) =>
        (await _agent.Call(Search, "SearchMetadata", [text], AgentFixture.Context(sln))).GetProperty("argument");

    private static JsonElement Single(JsonElement array) => Assert.Single(array.EnumerateArray());

    /// <summary>
    /// Wraps a plain condition for the async overload.
    /// </summary>
    private static Task Until(Func<bool> done) => Until(() => Task.FromResult(done()));

    /// <summary>
    /// Waits for what the agent does off the request: hub events and re-indexing after a quiet period.
    /// </summary>
    private static async Task Until(Func<Task<bool>> done)
    {
        // Up to 100 tries 100 ms apart, about ten seconds in all.
        for (var i = 0; i < 100 && !await done(); i++)
        {
            await Task.Delay(100);
        }
        // One last check, so a timeout fails as an assertion instead of passing silently.
        Assert.True(await done());
    }
}
