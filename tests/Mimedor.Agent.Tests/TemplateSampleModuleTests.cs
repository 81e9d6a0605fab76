/*
 * Drives the agent's template, sample, package-manager, application and asset-repository proxies
 * end to end through the shared AgentFixture, each test in its own temporary folder that Dispose
 * deletes. Pack copies the test module and the Test.Starter template from the test output and
 * packs them with PackAll into a folder repository. EmptyApplication creates a solution and an
 * application through the template proxy, and UseRepositories registers repository folders for a
 * solution. The tests pack and register a repository before they install a module from it. One
 * test calls ModulePackager directly, with no agent request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.Packager.Packaging;
using Mimedor.BralaVo.Packager.Packaging.Module;
using Xunit;

namespace Mimedor.Agent.Tests;

/// <summary>
/// Application templates, samples and packaging an application as a module, run through the agent
/// against a folder repository that the project's packager fills with the test module and template.
/// </summary>
[Collection("Agent")]
public class TemplateSampleModuleTests : IDisposable
{
    /// <summary>
    /// Service names passed to the agent's Call and Invoke to pick the proxy that handles a
    /// request.
    /// </summary>
    private const string Templates = "LocalApplicationTemplateServiceNodeIpcProxy";
    private const string Samples = "LocalSamplesServiceNodeIpcProxy";
    private const string Packages = "LocalPackageManagerServiceNodeIpcProxy";
    /// <summary>
    /// First page of ten results, used by every search call below.
    /// </summary>
    private static readonly object Page = new { PageNumber = 1, PageSize = 10 };
    /// <summary>
    /// Installation settings with every asset kind turned on, so that designers and template
    /// outputs land in the application.
    /// </summary>
    private static readonly object AllAssets = new
    {
        EnableFactoryExtensions = true, InstallDesigners = true, InstallTemplateOutputs = true, InstallDesignerMetadata = true, InstallApplicationSettings = true
    };
    private readonly AgentFixture _agent;
    /// <summary>
    /// Each test gets a fresh instance, so each test has its own folder; every solution, repository
    /// and output path below lives under it.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("mimedor-templates-").FullName;

    public TemplateSampleModuleTests(AgentFixture agent) => _agent = agent;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public async Task An_application_from_a_packed_template_gets_its_modules_and_template_metadata_on_InstallAll()
    {
        // The folder repository holds both the packed module and the template, so one path serves
        // the template search and the module install.
        var repo = Pack();
        // Single() requires the search for "starter" to find exactly one template.
        var found = (await _agent.Call(Templates, "SearchApplicationTemplates", [repo, "starter", false, false, Page])).GetProperty("output").GetProperty("data").EnumerateArray().Single();
        // The legacy output location "../../src" is read as one inside the application's folder.
        Assert.Equal("${application.name}/src", found.GetProperty("defaults").GetProperty("relativeOutputLocation").GetString());
        // The id is looked up in lower case and the version as "latest", while the application is
        // later created with "Test.Starter" and "1.2.0".
        var details = (await _agent.Call(Templates, "GetApplicationTemplateDetails", [repo, "test.starter", "latest"])).GetProperty("output");
        Assert.Equal(("Test Starter", "Starts with the test module."), (details.GetProperty("name").GetString(), details.GetProperty("fullDescription").GetString()));
        // The first component of the first component group lists Test.Module as its first module.
        Assert.Equal("Test.Module", details.GetProperty("componentGroups")[0].GetProperty("components")[0].GetProperty("modules")[0].GetProperty("id").GetString());

        var sln = Path.Combine(_root, "Store", "Store.isln");
        // The template details' minimum dependency versions are passed back unchanged when the
        // application is created.
        var created = (await _agent.Call(Templates, "CreateApplicationWithTemplate", [new
        {
            ApplicationName = "Shop", ApplicationFilePath = Path.Combine(_root, "Store", "Shop", "Shop.application.config"),
            SolutionName = "Store", SolutionFilePath = sln, Icon = new { Source = "rocket", Type = 2 },
            ApplicationTemplateIdentifier = "Test.Starter", ApplicationTemplateVersion = "1.2.0", RelativeOutputLocation = "../src",
            ApplicationTemplateAssetRepositoryAddress = repo, AdditionalSettings = Array.Empty<object>(),
            Modules = new[] { new { Id = "Test.Module", Version = "1.0.0", InstallationSettings = AllAssets } },
            MinimumDependencyVersions = details.GetProperty("minimumDependencyVersions")
        }])).GetProperty("output");
        var app = created.GetProperty("id").GetString();
        // The packed folder is registered as a repository of the new solution before InstallAll
        // runs.
        await UseRepositories(sln, repo);
        // InstallAll takes the preferred repository and minimum dependency versions from the
        // creation output, not from the values sent in.
        await _agent.Call(Packages, "InstallAll", [app, created.GetProperty("preferredRepository").GetString(), created.GetProperty("minimumDependencyVersions")], AgentFixture.Context(sln, app));

        // The module brings the designer; the template's own content adds a package named after
        // the application.
        var domain = Path.Combine(_root, "Store", "Shop", "Mimedor.Metadata", "Domain");
        Assert.True(File.Exists(Path.Combine(domain, "Domain.designer.config")));
        Assert.True(File.Exists(Path.Combine(domain, "ShopModel", "ShopModel.pkg.config")));
    }

    [Fact]
    public async Task A_solution_packaged_as_a_sample_is_found_by_its_category_and_created_again_with_its_source()
    {
        // Here the application is only the solution to be packaged, and its id is later compared
        // with the copy's.
        var (sln, app) = await EmptyApplication("Store", "Shop");
        // A source file beside the application, which IncludeSourceCode should carry into the
        // sample and back out on creation.
        Directory.CreateDirectory(Path.Combine(_root, "Store", "src"));
        File.WriteAllText(Path.Combine(_root, "Store", "src", "Program.cs"), "class Program {}");
        var samples = Path.Combine(_root, "samples");
        await _agent.Call(Samples, "PackageSolutionAsSample", [new
        {
            Identifier = "Store.Sample", Version = "1.0.0", DisplayName = "Store sample", AdditionalImages = new[] { "a.png" },
            AllowRenameApplication = true, IncludeSourceCode = true, SaveToPath = Path.Combine(samples, "ignored.iat")
        }], AgentFixture.Context(sln));
        // The package is named from the identifier and version and written to the folder of
        // SaveToPath; the file name given there is not used.
        Assert.True(File.Exists(Path.Combine(samples, "Store.Sample.1.0.0.iat")));
        Assert.Equal("Store.Sample", (await _agent.Call(Samples, "GetSampleSpecifcation", [], AgentFixture.Context(sln))).GetProperty("value").GetProperty("identifier").GetString());

        // Counts matches for "store" in the sample folder under one category.
        async Task<int> Count(string category) =>
            (await _agent.Call(Samples, "SearchSamples", [samples, "store", category, false, false, Page])).GetProperty("value").GetProperty("totalCount").GetInt32();
        // The packaged solution is listed under "sample-solution" and under the wildcard "*", but
        // not under "application-template".
        Assert.Equal((1, 0, 1), (await Count("sample-solution"), await Count("application-template"), await Count("*")));
        // Invoke returns the raw response rather than the parsed output, so a failing request's
        // status and body can be checked.
        var wrong = await _agent.Invoke(Samples, "SearchSamples", [samples, "", "samples", false, false, Page]);
        Assert.Equal(HttpStatusCode.InternalServerError, wrong.StatusCode);
        Assert.Contains("Unknown template type: samples", await wrong.Content.ReadAsStringAsync());
        var details = (await _agent.Call(Samples, "GetSampleDetails", [samples, "Store.Sample", "1.0.0"])).GetProperty("value");
        // The sample's default application name is the packaged application's name, Shop, not the
        // display name.
        Assert.Equal(("Store sample", "Shop"), (details.GetProperty("name").GetString(), details.GetProperty("defaults").GetProperty("name").GetString()));

        // A folder of the user's own named tmp beside the new solution is left alone.
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_root, "Copy", "tmp")).FullName, "keep.txt"), "mine");
        // The copy uses a new solution Copy and renames the application to Outlet, which
        // AllowRenameApplication permitted when packing.
        var copy = (await _agent.Call(Samples, "CreateSample", [new
        {
            SampleIdentifier = "Store.Sample", SampleVersion = "1.0.0", SolutionName = "Copy", ApplicationName = "Outlet",
            AssetRepositoryAddress = samples, SolutionFilePath = Path.Combine(_root, "Copy", "Copy.isln"),
            Icon = new { Source = "rocket", Type = 2 }, IncludeSourceCode = true
        }])).GetProperty("value").GetProperty("createdApplications").EnumerateArray().Single();

        Assert.Equal("Outlet", copy.GetProperty("name").GetString());
        // A created sample application gets a new id instead of the packaged one.
        Assert.NotEqual(app, copy.GetProperty("id").GetString());
        Assert.True(File.Exists(Path.Combine(_root, "Copy", "Outlet", "Outlet.application.config")));
        // Source code lands relative to the new solution, as it sat relative to Store.
        Assert.True(File.Exists(Path.Combine(_root, "Copy", "src", "Program.cs")));
        Assert.True(File.Exists(Path.Combine(_root, "Copy", "tmp", "keep.txt")));
    }

    [Fact]
    public async Task An_application_packaged_as_a_module_installs_with_its_dependency_into_another_application()
    {
        // Pack is needed because the source application must already hold Test.Module, whose
        // content the new module takes with it.
        var repo = Pack();
        // An empty folder that becomes the second repository, the one the packaged application is
        // saved into.
        var modules = Directory.CreateDirectory(Path.Combine(_root, "modules")).FullName;
        var (sln, source) = await EmptyApplication("Store", "Shop");
        // Both repositories are registered up front so the later install can resolve Shop.Module
        // and its Test.Module dependency.
        await UseRepositories(sln, repo, modules);
        await Install(sln, source, "Test.Module", repo);

        await _agent.Call("ApplicationServiceNodeIpcProxy", "PackageAsModule", [new
        {
            ApplicationId = source, Identifier = "Shop.Module", Version = "1.0.0", ShortDescription = "The shop", Authors = "Tests", SaveToPath = modules
        }], AgentFixture.Context(sln));
        var spec = await _agent.Call("ApplicationServiceNodeIpcProxy", "GetModuleSpecification", [source], AgentFixture.Context(sln));
        Assert.Equal(("Shop.Module", "The shop"), (spec.GetProperty("value").GetProperty("identifier").GetString(), spec.GetProperty("value").GetProperty("shortDescription").GetString()));

        // Reusing the solution name Store puts Outlet into the same solution as Shop.
        var (_, target) = await EmptyApplication("Store", "Outlet");
        // The changes list of the install is what shows the dependency being pulled in.
        var changes = await Install(sln, target, "Shop.Module", modules);

        // The package the module's content made in the source application travels in the module,
        // and the module it references comes along as a dependency.
        Assert.Equal(["Shop.Module", "Test.Module"], changes.EnumerateArray().Select(x => x.GetProperty("id").GetString()).Order());
        // modules.config lists each installed module as an element with a moduleId attribute.
        var installed = XDocument.Load(Path.Combine(_root, "Store", "Outlet", "modules.config")).Root!.Elements().Select(x => (string)x.Attribute("moduleId"));
        Assert.Equal(["Shop.Module", "Test.Module"], installed.Order());
        // The cached, extracted copy of Shop.Module in the solution holds exactly one
        // Model.pkg.config.
        Assert.Single(Directory.GetFiles(Path.Combine(_root, "Store", ".mimedor", "modules", "Shop.Module.1.0.0"), "Model.pkg.config", SearchOption.AllDirectories));
    }

    [Fact]
    public async Task The_client_range_written_into_a_sample_and_a_module_spec_fits_every_module_of_the_solution()
    {
        // The template proxy writes modules.config when it creates the application; it is
        // overwritten here.
        var (sln, app) = await EmptyApplication("Ranges", "App");
        // Equal bounds keep the exclusive one; a range that doesn't parse is left out.
        File.WriteAllText(Path.Combine(_root, "Ranges", "App", "modules.config"), """
            <modules>
              <module moduleId="A" version="1.0.0" supportedClientVersions="[4.0, 6.0)" />
              <module moduleId="B" version="1.0.0" supportedClientVersions="(4.2, 5.0]" />
              <module moduleId="C" version="1.0.0" supportedClientVersions="[4.2, 5.0)" />
              <module moduleId="D" version="1.0.0" supportedClientVersions="any" />
            </modules>
            """);
        // Both packages go here; the specs checked below are the ones written beside the solution
        // and inside the application.
        var output = Path.Combine(_root, "out");

        await _agent.Call(Samples, "PackageSolutionAsSample", [new { Identifier = "Ranges", Version = "1.0.0", AdditionalImages = Array.Empty<string>(), SaveToPath = Path.Combine(output, "x") }], AgentFixture.Context(sln));
        await _agent.Call("ApplicationServiceNodeIpcProxy", "PackageAsModule", [new { ApplicationId = app, Identifier = "Ranges.Module", Version = "1.0.0", SaveToPath = output }], AgentFixture.Context(sln));

        // Lower bounds 4.0 inclusive, 4.2 exclusive and 4.2 inclusive give 4.2, exclusive; upper
        // bounds 6.0 exclusive, 5.0 inclusive and 5.0 exclusive give 5.0, exclusive; D is left
        // out; versions are written with three parts.
        Assert.Equal("(4.2.0, 5.0.0)", XDocument.Load(Path.Combine(_root, "Ranges", "App.iatspec")).Root!.Element("supportedClientVersions")!.Value);
        Assert.Equal("(4.2.0, 5.0.0)", XDocument.Load(Path.Combine(_root, "Ranges", "App", "App.imodspec")).Root!.Element("supportedClientVersions")!.Value);
    }

    [Fact]
    public void The_packager_fills_id_outDir_and_configuration_into_the_spec_in_any_case()
    {
        _ = _agent.Server; // the agent's start sets the file system the packager reads through
        // Two Parent steps go from bin/Release back to the Token.Mod folder.
        var dir = Directory.CreateDirectory(Path.Combine(_root, "Token.Mod", "bin", "Release")).Parent!.Parent!.FullName;
        File.WriteAllText(Path.Combine(dir, "bin", "Release", "Token.Mod.dll"), "binary");
        var spec = Path.Combine(dir, "Token.Mod.imodspec");
        // The spec uses $id$, $Configuration$ and $OUTDIR$ in three different letter cases.
        File.WriteAllText(spec, "<package><id>$id$</id><version>1.0.0</version><summary>$Configuration$ build</summary><files><file src=\"$OUTDIR$/Token.Mod.dll\" /></files><metadata /></package>");
        var log = new Log();

        // Without an id the spec's file name stands in; the output folder's backslashes become slashes.
        ModulePackager.CreatePackage(spec, Path.Combine(_root, "a"), "Release", null, @"bin\Release", log);
        // Here the configuration is null, so $Configuration$ becomes empty, and the id is given.
        ModulePackager.CreatePackage(spec, Path.Combine(_root, "b"), null, "Other.Mod", "bin/Release", log);

        Assert.Equal(("Token.Mod", "Release build"), Read(Path.Combine(_root, "a", "Token.Mod.1.0.0.imod"), "Token.Mod"));
        // The null configuration gives a summary of " build" with a leading space.
        Assert.Equal(("Other.Mod", " build"), Read(Path.Combine(_root, "b", "Other.Mod.1.0.0.imod"), "Other.Mod"));
        // Only the call without a configuration warns; the Log records warnings only.
        Assert.Contains(log.Warnings, x => x.Contains("no 'configuration' argument"));

        // Opens a package, checks that the $OUTDIR$ file landed under lib/, and returns the id and
        // summary from the spec entry named after the id.
        static (string, string) Read(string imod, string id)
        {
            using var zip = ZipFile.OpenRead(imod);
            Assert.NotNull(zip.GetEntry("lib/Token.Mod.dll"));
            using var stream = zip.GetEntry($"{id}.1.0.0.imodspec")!.Open();
            var root = XDocument.Load(stream).Root!;
            return (root.Element("id")!.Value, root.Element("summary")!.Value);
        }
    }

    /// <summary>
    /// Packs the test module and the Test.Starter template with the packager's PackAll into a
    /// folder repository, and returns its path.
    /// </summary>
    private string Pack()
    {
        _ = _agent.Server;
        var src = Path.Combine(_root, "src");
        // Each input lands under src in a folder named by its last segment, e.g.
        // "Inputs/Test.Module" becomes src/Test.Module.
        foreach (var input in new[] { "Inputs/Test.Module", "Templates/Test.Starter" })
        {
            var from = Path.Combine(AppContext.BaseDirectory, input);
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(src, Path.GetFileName(input), Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(to)!);
                File.Copy(file, to);
            }
        }

        Directory.CreateDirectory(Path.Combine(src, "Test.Module", "bin"));
        File.WriteAllText(Path.Combine(src, "Test.Module", "bin", "Test.Module.dll"), "binary");
        // No id and "bin" as output folder; packages are written to _root/repo.
        PackAll.Run(src, Path.Combine(_root, "repo"), "Release", null, "bin", new Log());
        return Path.Combine(_root, "repo");
    }

    /// <summary>
    /// Creates an application with an output location of "../src" under
    /// _root/&lt;solution&gt;/&lt;name&gt;, with the solution file at
    /// _root/&lt;solution&gt;/&lt;solution&gt;.isln.
    /// </summary>
    private async Task<(string Solution, string Application)> EmptyApplication(string solution, string name)
    {
        var sln = Path.Combine(_root, solution, $"{solution}.isln");
        var created = await _agent.Call(Templates, "CreateEmptyApplication", [new
        {
            Name = name, Icon = new { Source = "rocket", Type = 2 }, RelativeOutputLocation = "../src", SolutionFilePath = sln,
            ApplicationFilePath = Path.Combine(_root, solution, name, $"{name}.application.config")
        }]);
        return (sln, created.GetProperty("output").GetProperty("id").GetString());
    }

    /// <summary>
    /// Each repository is named after its folder; the list is sent as one update for the solution.
    /// </summary>
    private Task UseRepositories(string sln, params string[] addresses) =>
        _agent.Call("AssetRepositoryServiceNodeIpcProxy", "UpdateRepositories",
            [addresses.Select(x => new { Name = Path.GetFileName(x), Address = x, IsBuiltIn = false, Context = 1 }).ToArray()], AgentFixture.Context(sln));

    /// <summary>
    /// Installs version 1.0.0 with every asset kind and returns the response's content, which lists
    /// the changed modules by id.
    /// </summary>
    private async Task<JsonElement> Install(string sln, string app, string module, string repository) =>
        (await _agent.Call(Packages, "InstallPackage", [app, new { PackageId = module, Version = "1.0.0", Repository = repository, InstallationSettings = AllAssets }],
            AgentFixture.Context(sln, app))).GetProperty("content");

    /// <summary>
    /// Keeps only warning messages so a test can look for one; the other levels are dropped.
    /// </summary>
    private class Log : ILog
    {
        public List<string> Warnings { get; } = [];
        public void Debug(string message) { }
        public void Info(string message) { }
        public void Warning(string message) => Warnings.Add(message);
        public void Failure(string exceptionMessage) { }
        public void Failure(Exception exception) { }
    }
}
