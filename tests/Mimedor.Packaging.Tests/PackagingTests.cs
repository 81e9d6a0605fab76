/*
 * Exercises the packager and the module installer in-process, without the agent. Pack lays the
 * input module out under src and packs it with ModulePackager into one .imod. The tests read that
 * package back through ModuleHelper, find it through a folder repository, and install and
 * uninstall it through ModuleInstallationManager, wired by hand with the test stubs. The last test
 * shows PackAll skipping a spec under a .mimedor folder. The constructor sets the static
 * FileSystem before any of this runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Common.Publishing;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.Packager.Packaging;
using Mimedor.BralaVo.Packager.Packaging.Module;
using Mimedor.BralaVo.Packaging.Api;
using Mimedor.BralaVo.Packaging.HttpClients;
using Mimedor.BralaVo.Packaging.Services;
using Mimedor.BralaVo.Packaging.Services.MetadataInstallation;
using Mimedor.BralaVo.Packaging.Services.Modules;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace Mimedor.Packaging.Tests;

public class PackagingTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("mimedor-packaging-").FullName;
    private readonly TestLog _log = new();

    /// <summary>
    /// The packager and installer read through the static FileSystem, so the real one is set before
    /// each test.
    /// </summary>
    public PackagingTests() => FileSystem.Instance = new RealFileSystem();

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public void Packing_a_spec_gives_the_layout_that_extraction_and_the_installer_read_back()
    {
        var imod = Pack(Path.Combine(_root, "repo"));

        // The path is passed along with the bytes, which are what the spec is read from.
        var spec = ModuleHelper.GetModuleConfiguration(File.ReadAllBytes(imod), imod);
        var designer = spec.IndexEntries.Single(x => x.Type == ModuleIndexEntryType.Designer);
        var package = spec.IndexEntries.Single(x => x.Type == ModuleIndexEntryType.Package);
        using (var zip = ZipFile.OpenRead(imod))
        {
            // Subset takes the zip's entries as the superset, so every listed name must be in the
            // package; other entries are allowed.
            Assert.Subset(zip.Entries.Select(x => x.FullName).ToHashSet(),
                new HashSet<string> { "lib/Test.Module.dll", "Test.Module.1.0.0.imodspec", designer.Location, package.Location });
        }

        Assert.Equal(("Test.Module", "1.0.0"), (spec.Id, spec.Version));
        // Only the hash's shape is checked: 32 lowercase hex characters.
        Assert.Matches("^[0-9a-f]{32}$", spec.Hash);
        Assert.Equal("designer/Domain.designer.config", designer.Location);
        // The first 17 characters, "packages/" plus "Sample__"; the rest of the location is not
        // checked.
        Assert.Equal("packages/Sample__", package.Location[..17]);
        using var stream = new MemoryStream(File.ReadAllBytes(imod));
        Assert.Equal("Domain", ModuleHelper.GetDesignerConfigurations(stream, [designer.Location], imod).Single().Name);
    }

    [Fact]
    public async Task A_folder_repository_finds_the_packed_module_by_search_and_by_version()
    {
        var folder = Path.GetDirectoryName(Pack(Path.Combine(_root, "repo")));
        // A folder path resolves with no container, solution context or asset service.
        var repository = new ModuleRepositoryProvider(null, null, null).Resolve(folder);
        var paging = new PagedSearchCriteria { PageNumber = 1, PageSize = 10 };

        // Both terms match, ignoring case; "other" matches nothing, so the second search finds
        // nothing.
        var found = await repository.SearchModules(new ModuleSearchCriteria("sample DOMAIN", null, false, false), paging);
        var missed = await repository.SearchModules(new ModuleSearchCriteria("sample other", null, false, false), paging);

        Assert.Equal("Test.Module", Assert.Single(found.Data).Id);
        Assert.Empty(missed.Data);
        // The id lookup ignores case.
        Assert.Equal("1.0.0", Assert.Single(await repository.GetModuleVersions("test.module", false, false, null)).Version);
        // "1.0" finds the 1.0.0 package; a version that isn't there gives null.
        Assert.Equal("Test.Module", (await repository.GetModuleVersionDetails("Test.Module", "1.0")).Identifier);
        Assert.Null(await repository.GetModuleVersionDetails("Test.Module", "2.0.0"));
        // Download returns the package file's bytes unchanged.
        Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "Test.Module.1.0.0.imod")), (await repository.Download("Test.Module", "1.0.0")).File);
    }

    [Fact]
    public async Task Installing_into_an_application_writes_its_files_and_uninstalling_removes_them()
    {
        var repo = Path.GetDirectoryName(Pack(Path.Combine(_root, "repo")));
        // The solution, the application and the repositories file are saved to disk first, since
        // the installer loads them from there.
        var solution = SolutionPersistable.Create("Sln", null, null, null, Path.Combine(_root, "sln", "Sln.isln"));
        var application = ApplicationPersistable.Create(Path.Combine(_root, "sln", "App", "App.application.config"), "App", null, null, null, null);
        solution.AddApplicationReference(application);
        solution.Save();
        application.SaveAllChanges(false);
        var repositories = AssetRepositoriesPersistable.LoadOrCreate(Path.Combine(_root, "sln", "mimedor.repositories.config"));
        repositories.Entries = [new AssetRepositoryEntry { Name = "local", Address = repo }];
        repositories.Save();

        // The operation headers carry the solution path and application id, and the solution
        // context is created after they are set.
        OperationContext.Set(new Operation(solution.AbsolutePath, application.Id));
        DomainPublisher.Set(new Dispatcher());
        var context = new SolutionContext(new SolutionPersistenceManager());
        var container = new UnityContainer();
        // Both HTTP helpers are registered as one instance per container.
        container.RegisterType<IHttpClientService, HttpClientService>(new ContainerControlledLifetimeManager());
        container.RegisterType<IModuleServerHelper, ModuleServerHelper>(new ContainerControlledLifetimeManager());
        var assets = new AssetRepositoryService(context);
        var modules = new ModulePersistenceManager(context);
        var manager = new ModuleInstallationManager(modules, context, new ModuleRepositoryProvider(container, context, assets),
            new Logger(), null, new MetadataInstaller(modules), null, assets);
        var appDir = Path.Combine(_root, "sln", "App");
        // Extracted packages are cached under the solution's .mimedor/modules, in a folder named
        // id.version.
        var cache = Path.Combine(_root, "sln", ".mimedor", "modules", "Test.Module.1.0.0");

        var installed = await manager.UpdateModuleAndDependencies(application.Id, "Test.Module", "1.0.0",
            new ModuleInstallationSettings(true, true, true, true, true), false, [], repo);

        Assert.Equal("1.0.0", Assert.Single(installed).ToVersion);
        Assert.Equal(("Test.Module", "1.0.0"), InstalledModules.Load(Path.Combine(appDir, "modules.config")).Modules.Select(x => (x.ModuleId, x.Version)).Single());
        // After installing, the cache folder passes the integrity check and holds a manifest.xml.
        Assert.True(ModuleIntegrityHelper.CheckIntegrity(cache));
        Assert.True(File.Exists(Path.Combine(cache, "manifest.xml")));
        Assert.Equal("Domain", new CachingModuleFileProvider(null, null, [], context, false, new Logger()).GetDesignerConfigs("Test.Module", "1.0.0").Single().Name);
        // Reload reads the saved application again, so the designer found was written by the
        // installer.
        var designer = ApplicationPersistable.Reload(application).GetDesigners().Single();
        Assert.Equal("Domain", designer.Name);
        Assert.True(File.Exists(Path.Combine(appDir, "Mimedor.Metadata", "Domain", "Domain.designer.config")));
        var model = designer.GetPackages().Single();
        Assert.Equal("Model", model.Name);
        // The Model package references Sample, which matches the "packages/Sample__" entry in the
        // package.
        Assert.Equal("Sample", Assert.Single(model.References).Name);

        var removed = await manager.UninstallModule(application.Id, "Test.Module", false, false);

        Assert.Equal("Test.Module", Assert.Single(removed).Id);
        // Uninstalling empties modules.config and removes the designer from the application.
        Assert.Empty(InstalledModules.Load(Path.Combine(appDir, "modules.config")).Modules);
        Assert.Empty(ApplicationPersistable.Reload(application).GetDesigners());
    }

    [Fact]
    public void PackAll_skips_specs_under_a_mimedor_folder()
    {
        // With a null destination Pack only lays out src, so PackAll below does the packing.
        Pack(null);
        // A spec inside a .mimedor folder under the source tree, as a module cache would leave it.
        var cached = Path.Combine(_root, "src", ".mimedor", "modules", "Cached.Module.1.0.0");
        Directory.CreateDirectory(cached);
        File.WriteAllText(Path.Combine(cached, "Cached.Module.imodspec"), "<package><id>Cached.Module</id><version>1.0.0</version></package>");
        var output = Path.Combine(_root, "out");

        PackAll.Run(Path.Combine(_root, "src"), output, "Release", null, "bin", _log);

        // Test.Module is the only package written; the cached spec is not packed.
        Assert.Equal(["Test.Module.1.0.0.imod"], Directory.GetFiles(output).Select(Path.GetFileName));
        // The skip is logged as a message starting "Ignoring" that names the file.
        Assert.Contains(_log.Messages, x => x.StartsWith("Ignoring") && x.Contains("Cached.Module.imodspec"));
    }

    /// <summary>
    /// Lays the input module out under src/Test.Module with its binary in bin/, and packs it into
    /// the destination when one is given.
    /// </summary>
    private string Pack(string destination)
    {
        var source = Path.Combine(AppContext.BaseDirectory, "Inputs", "Test.Module");
        var module = Path.Combine(_root, "src", "Test.Module");
        // Files keep their relative layout under src/Test.Module.
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(module, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }

        Directory.CreateDirectory(Path.Combine(module, "bin"));
        File.WriteAllText(Path.Combine(module, "bin", "Test.Module.dll"), "binary");
        if (destination == null)
        {
            return null;
        }

        // Packed with configuration Release and no id override, so the name comes from the spec:
        // Test.Module.1.0.0.imod.
        ModulePackager.CreatePackage(Path.Combine(module, "Test.Module.imodspec"), destination, "Release", null, "bin", _log);
        return Path.Combine(destination, "Test.Module.1.0.0.imod");
    }

    /// <summary>
    /// Records messages of every level so a test can search the whole log.
    /// </summary>
    private class TestLog : ILog
    {
        public List<string> Messages { get; } = [];
        public void Debug(string message) => Messages.Add(message);
        public void Failure(Exception exception) => Messages.Add(exception.ToString());
        public void Failure(string exceptionMessage) => Messages.Add(exceptionMessage);
        public void Info(string message) => Messages.Add(message);
        public void Warning(string message) => Messages.Add(message);
    }

    /// <summary>
    /// Supplies the two headers that the solution context reads to find the solution and the
    /// application.
    /// </summary>
    private class Operation(string solutionPath, string applicationId) : IOperationContext
    {
        public IReadOnlyDictionary<string, string> Headers { get; } = new Dictionary<string, string>
        {
            [SolutionContext.Headers.SolutionPathHeader] = solutionPath,
            [SolutionContext.Headers.ApplicationIdHeader] = applicationId
        };
    }

    /// <summary>
    /// Answers every request with the default response and drops every published event.
    /// </summary>
    private class Dispatcher : IDomainEventDispatcher
    {
        public Task<TResponse> Request<TResponse>(IDomainRequest<TResponse> request) => Task.FromResult(default(TResponse));
        public Task Publish(IDomainEvent @event) => Task.CompletedTask;
    }

    /// <summary>
    /// Runs each tracked action at once and returns its result, with no progress reporting.
    /// </summary>
    private class Logger : IModuleInstallationLogger
    {
        public void TrackTask(string inProgressMessage, string onCompletedMessage, Action action) => action();
        public TResult TrackTask<TResult>(string inProgressMessage, string onCompletedMessage, Func<TResult> action, int? subTaskCount = null) => action();
        public Task TrackTask(string inProgressMessage, string onCompletedMessage, Func<Task> action, int? subTaskCount = null) => action();
        public Task<TResult> TrackTask<TResult>(string inProgressMessage, string onCompletedMessage, Func<Task<TResult>> action, int? subTaskCount = null) => action();
    }
}
