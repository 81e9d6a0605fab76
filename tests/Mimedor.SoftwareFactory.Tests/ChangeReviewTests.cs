using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.Registrations;
using Mimedor.SoftwareFactory.Configuration;
using Mimedor.SoftwareFactory.Engine;
using Mimedor.SoftwareFactory.Engine.ChangeManagement;
using Mimedor.SoftwareFactory.Engine.Metadata;
using Mimedor.SoftwareFactory.Engine.Output;
using Mimedor.SoftwareFactory.Engine.Runtime;
using Mimedor.SoftwareFactory.Eventing;
using Mimedor.SoftwareFactory.Modules;
using Mimedor.SoftwareFactory.SharedMessaging;
using Xunit;

// The engine keeps process-wide state (FactoryContext, FileSystem), so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mimedor.SoftwareFactory.Tests;

/// <summary>
/// What the user does with a staged run while it waits on the change prompt, sent as the agent
/// forwards it from the front end, behind the licence check (the run starts at the orchestrator).
/// </summary>
public class ChangeReviewTests : IDisposable
{
    private const string CorrelationId = "Test.Factory.Greeting";
    private readonly string _root = Directory.CreateTempSubdirectory("sf-review").FullName;

    public void Dispose()
    {
        try { Directory.Delete(_root, true); } catch (IOException) { }
    }

    [Fact]
    public async Task Ignoring_approving_noting_revoking_and_reprocessing_during_the_prompt_persist_and_the_change_is_then_written()
    {
        FileSystem.Instance = new CachingFileSystem();
        var (solution, application) = SolutionWithModule();
        // A deviation recorded by an earlier run, which this run lists with the change.
        new DeviationsLogPersistable(application.AbsolutePath) { Files = [new FileDeviationPersistable { CorrelationId = CorrelationId, RelativePath = "greeting.txt", Count = 1 }] }.Save();
        var host = new ReviewingHost();
        FactoryContext.Set(new FactoryContext(host, application.AbsolutePath, solution.AbsolutePath, "Tester", "tester",
            new LicenseDetails("tester", "Tester", -1, "Test", ["canRunSoftwareFactory", "canApplySoftwareFactoryChanges"], null), null, false));
        var context = new StaticSolutionContext(solution, application);
        var moduleConfig = new ModuleConfigManager(context);
        var loader = new ManifestLoader(moduleConfig.GetModuleInfo(application.Id)
            .Select(x => new PluginConfiguration(x.Id, x.Version, Path.Combine(solution.ModulesCacheAbsolutePath, $"{x.Id}.{x.Version}", "lib"),
                x.Files.Select(f => new PluginConfigurationAssembly(Path.GetFileName(f.Src), f.TypeFilters)).ToList())).ToList());
        TaskTracker.StartTask("Loading", loader.LoadAssemblies);
        var types = loader.GetExportedTypes().ToArray();
        var dispatcher = new SoftwareFactoryEventDispatcher();
        var outputLog = new OutputLog(context);
        var watcher = new OutputFileWatcher(FileSystem.Instance);
        var changeManager = new InteractiveElectronChangeManager(dispatcher, context, watcher, outputLog);
        var solutionConfig = new SolutionConfig(context);
        var orchestrator = new SoftwareFactoryProcessOrchestrator(
            types.Where(typeof(IRegistration).IsAssignableFrom).Select(x => (IRegistration)Activator.CreateInstance(x)).ToArray(),
            solutionConfig, new OutputManager(dispatcher, watcher, changeManager, context), changeManager, new MetadataManager(solutionConfig),
            moduleConfig, [], new MimedorModuleResolver(loader.AssemblyModuleMap), dispatcher, context,
            new ApplicationConfigurationProvider(application.Id, solutionConfig), FileSystem.Instance, new PreviousExecutionOutputLogAdapter(outputLog), outputLog);
        orchestrator.Initialize(null, types);
        var target = Path.Combine(application.DirectoryPath, "greeting.txt");
        var seen = new List<string>();
        host.OnPrompt = () =>
        {
            host.Deliver(new IgnoreChangeMessage { CorrelationId = CorrelationId, Path = "greeting.txt", Notes = "mine" });
            seen.Add(outputLog.TryGetIsIgnored(CorrelationId, null, out var notes) ? notes : "not ignored");
            host.Deliver(new UnignoreChangeMessage { CorrelationId = CorrelationId, Path = "greeting.txt" });
            seen.Add(outputLog.TryGetIsIgnored(CorrelationId, null, out notes) ? notes : "not ignored");
            host.Deliver(new ApproveDeviation(CorrelationId, "fine"));
            seen.Add(Deviation().ApprovedByAccountName);
            host.Deliver(new UpdateDeviationNotes { CorrelationId = CorrelationId, Notes = "why" });
            seen.Add(Deviation().Notes);
            host.Deliver(new RevokeDeviationApproval(CorrelationId, null));
            seen.Add(Deviation().ApprovedByAccountName ?? "revoked");
            host.Deliver(new ReprocessOutputFile(target));
        };

        await orchestrator.ProcessAsync([application.Id], default);

        Assert.Equal(["mine", "not ignored", "tester", "why", "revoked"], seen);
        // Each deviation change is sent on as the agent shows it: approved, noted, then revoked.
        Assert.Equal([("tester", null), ("tester", "why"), (null, "why")],
            host.Sent.OfType<FileSystemChangeMessage>().Select(x => (x.Deviation.ApprovedByAccountName, x.Deviation.Notes)));
        Assert.True(host.Sent.OfType<FactoryExecutionCompletedMessage>().Single().IsSuccessful);
        Assert.Equal("Hello from App", File.ReadAllText(target));

        FileDeviationPersistable Deviation() => DeviationsLogPersistable.TryLoad(application.AbsolutePath).Files.Single(x => x.CorrelationId == CorrelationId);
    }

    /// <summary>
    /// A solution whose application has Test.Factory 1.0.0 installed and in its module cache.
    /// </summary>
    private (SolutionPersistable, ApplicationPersistable) SolutionWithModule()
    {
        var solution = SolutionPersistable.Create("Sln", null, null, null, Path.Combine(_root, "Sln.isln"));
        var application = ApplicationPersistable.Create(Path.Combine(_root, "App", "App.application.config"), "App", null, "", null, null);
        application.SaveAllChanges(false);
        solution.AddApplicationReference(application);
        solution.Save();
        new InstalledModules(Path.Combine(_root, "App", "modules.config")) { Modules = [new InstalledModule("Test.Factory", "1.0.0", true, false, false, false, false, null)] }.Save();
        var lib = Directory.CreateDirectory(Path.Combine(solution.ModulesCacheAbsolutePath, "Test.Factory.1.0.0", "lib")).FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Test.Factory.dll"), Path.Combine(lib, "Test.Factory.dll"));
        File.WriteAllText(Path.Combine(lib, "..", "Test.Factory.imodspec"),
            "<package><id>Test.Factory</id><version>1.0.0</version><files><file src=\"lib/Test.Factory.dll\" /></files></package>");
        return (SolutionPersistable.Load(solution.AbsolutePath), application);
    }

    /// <summary>
    /// Hands subscribed messages to the run's handlers as the messaging client does, and on the
    /// change prompt first runs OnPrompt, then confirms every change.
    /// </summary>
    private sealed class ReviewingHost : IMessagingClient
    {
        private readonly Dictionary<Type, List<Action<object>>> _handlers = [];
        public readonly List<object> Sent = [];
        public Action OnPrompt;

        public void Send(object message) { lock (Sent) Sent.Add(message); }

        public void Deliver<TMessage>(TMessage message) => _handlers[typeof(TMessage)].ForEach(x => x(message));

        public TResponse SendAndWait<TResponse>(IRequestMessage<TResponse> message) where TResponse : class
        {
            OnPrompt();
            return new ConfirmFileChangesMessage(((PromptFileChangesMessage)message).Changes.Select(x => new ChangeConfirmation(x.FileName, true, false)).ToList()) as TResponse;
        }

        public Action Subscribe<TMessage>(Action<TMessage> handle) where TMessage : IMessage
        {
            Action<object> handler = x => handle((TMessage)x);
            (_handlers.TryGetValue(typeof(TMessage), out var list) ? list : _handlers[typeof(TMessage)] = []).Add(handler);
            return () => _handlers[typeof(TMessage)].Remove(handler);
        }

        public void CancelWait() { }
        public void UnsubscribeAll() => _handlers.Clear();
        public void Dispose() { }
    }
}
