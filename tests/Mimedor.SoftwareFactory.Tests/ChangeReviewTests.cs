/*
 * Drives one engine run against a temporary solution whose application gets note.txt from a
 * template, and replays the user's review actions while the run waits on its change prompt.
 * ReviewingHost stands in for the messaging client: the run's handlers subscribe to it, and its
 * SendAndWait captures the prompt. It then runs OnPrompt, which delivers ignore, unignore,
 * approve, note, revoke and reprocess messages in that order and reads back the persisted state
 * after each one. Finally it confirms every listed change. The test then checks the prompt's
 * contents, the values read back, the messages the run sent on, the completion result and the
 * written file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.Configuration;
using Mimedor.Engine;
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
using Mimedor.Templates;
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
    /// <summary>
    /// CorrelationId serves as the template id, the template's CorrelationId metadata and the
    /// recorded deviation's id. This makes the staged change, the deviation and every delivered
    /// message refer to the same entry.
    /// </summary>
    private const string CorrelationId = "Test.Note";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temporary root holding
    /// the solution, the application and its output.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("sf-review").FullName;

    public void Dispose()
    {
        // An IOException during cleanup is swallowed, so a file still held open cannot fail a test
        // whose asserts already passed.
        try { Directory.Delete(_root, true); } catch (IOException) { }
    }

    [Fact]
    public async Task Ignoring_approving_noting_revoking_and_reprocessing_during_the_prompt_persist_and_the_change_is_then_written()
    {
        // FileSystem.Instance is process-wide, so a new instance is installed before any engine
        // object is built.
        FileSystem.Instance = new CachingFileSystem();
        // The application is created empty, with no modules, so the only template in play is
        // NoteRegistration's.
        var (solution, application) = Solution();
        // A deviation recorded by an earlier run, which this run lists with the change.
        new DeviationsLogPersistable(application.AbsolutePath) { Files = [new FileDeviationPersistable { CorrelationId = CorrelationId, RelativePath = "note.txt", Count = 1 }] }.Save();
        // All messages the engine sends go to this host, and its SendAndWait is where the
        // prompt-time actions run.
        var host = new ReviewingHost();
        // Both permissions are granted so the run may stage and apply changes. The account name
        // given here, tester, is the value the approval is later expected to record.
        FactoryContext.Set(new FactoryContext(host, application.AbsolutePath, solution.AbsolutePath, "Tester", "tester",
            new LicenseDetails("tester", "Tester", -1, "Test", ["canRunSoftwareFactory", "canApplySoftwareFactoryChanges"], null), null, false));
        var context = new StaticSolutionContext(solution, application);
        var solutionConfig = new SolutionConfig(context);
        var moduleConfig = new ModuleConfigManager(context);
        moduleConfig.GetModuleInfo(application.Id); // loads the application's (empty) module list
        var dispatcher = new SoftwareFactoryEventDispatcher();
        var outputLog = new OutputLog(context);
        var watcher = new OutputFileWatcher(FileSystem.Instance);
        // The change manager, output manager and orchestrator share one dispatcher, watcher,
        // output log and context. Messages the host delivers during the prompt therefore act on
        // the same state the run writes from.
        var changeManager = new InteractiveElectronChangeManager(dispatcher, context, watcher, outputLog);
        var orchestrator = new SoftwareFactoryProcessOrchestrator(
            [new NoteRegistration()], solutionConfig, new OutputManager(dispatcher, watcher, changeManager, context), changeManager,
            new MetadataManager(solutionConfig), moduleConfig, [], new MimedorModuleResolver(new Dictionary<Assembly, IMimedorModule>()),
            dispatcher, context, new ApplicationConfigurationProvider(application.Id, solutionConfig), FileSystem.Instance,
            new PreviousExecutionOutputLogAdapter(outputLog), outputLog);
        // Initialize is called before ProcessAsync, with NoteRegistration as the only type
        // offered.
        orchestrator.Initialize(null, [typeof(NoteRegistration)]);
        // The reprocess message takes the absolute path, while the ignore messages use the path
        // relative to the application folder.
        var target = Path.Combine(application.DirectoryPath, "note.txt");
        // One value is recorded after each of the first five actions; the asserts expect mine, not
        // ignored, tester, why, revoked.
        var seen = new List<string>();
        // The lambda runs inside SendAndWait while the run is blocked on the prompt. Deliver calls
        // the subscribed handlers on the same thread, so each read-back sees the effect of the
        // message just delivered.
        host.OnPrompt = () =>
        {
            host.Deliver(new IgnoreChangeMessage { CorrelationId = CorrelationId, Path = "note.txt", Notes = "mine" });
            // TryGetIsIgnored returns the ignore notes when the entry is ignored; otherwise the
            // text "not ignored" is recorded.
            seen.Add(outputLog.TryGetIsIgnored(CorrelationId, null, out var notes) ? notes : "not ignored");
            host.Deliver(new UnignoreChangeMessage { CorrelationId = CorrelationId, Path = "note.txt" });
            seen.Add(outputLog.TryGetIsIgnored(CorrelationId, null, out notes) ? notes : "not ignored");
            host.Deliver(new ApproveDeviation(CorrelationId, "fine"));
            // Deviation() reloads the deviations log from disk, so each read shows what was
            // persisted, not what is held in memory.
            seen.Add(Deviation().ApprovedByAccountName);
            host.Deliver(new UpdateDeviationNotes { CorrelationId = CorrelationId, Notes = "why" });
            seen.Add(Deviation().Notes);
            host.Deliver(new RevokeDeviationApproval(CorrelationId, null));
            // After the revoke, a null account name is recorded as "revoked".
            seen.Add(Deviation().ApprovedByAccountName ?? "revoked");
            // This is the last action before the host confirms the changes; the asserts then
            // expect note.txt to hold the template's text.
            host.Deliver(new ReprocessOutputFile(target));
        };

        // The default cancellation token is passed, so the run is not cancelled from outside.
        await orchestrator.ProcessAsync([application.Id], default);

        // Both the staged change and the earlier deviation appear exactly once in the prompt,
        // under the shared id.
        Assert.Equal((CorrelationId, CorrelationId), (host.Prompt.Changes.Single().CorrelationId, host.Prompt.Deviations.Single().CorrelationId));
        Assert.Equal(["mine", "not ignored", "tester", "why", "revoked"], seen);
        // Each deviation change is sent on as the agent shows it: approved, noted, then revoked.
        Assert.Equal([("tester", null), ("tester", "why"), (null, "why")],
            host.Sent.OfType<FileSystemChangeMessage>().Select(x => (x.Deviation.ApprovedByAccountName, x.Deviation.Notes)));
        // Single also fails the test if the run sent no completion message or sent more than one.
        Assert.True(host.Sent.OfType<FactoryExecutionCompletedMessage>().Single().IsSuccessful);
        Assert.Equal("A note", File.ReadAllText(target));

        // Single fails if the log has lost the entry or holds it twice.
        FileDeviationPersistable Deviation() => DeviationsLogPersistable.TryLoad(application.AbsolutePath).Files.Single(x => x.CorrelationId == CorrelationId);
    }

    /// <summary>
    /// The application is saved before the solution references it, and the solution is reloaded
    /// from disk so the test works on its persisted form.
    /// </summary>
    private (SolutionPersistable, ApplicationPersistable) Solution()
    {
        var solution = SolutionPersistable.Create("Sln", null, null, null, Path.Combine(_root, "Sln.isln"));
        var application = ApplicationPersistable.Create(Path.Combine(_root, "App", "App.application.config"), "App", null, "", null, null);
        application.SaveAllChanges(false);
        solution.AddApplicationReference(application);
        solution.Save();
        return (SolutionPersistable.Load(solution.AbsolutePath), application);
    }

    /// <summary>
    /// Registers a template that writes note.txt under the application's output root; its own, so
    /// that this test loads no module.
    /// </summary>
    public class NoteRegistration : IApplicationTemplateRegistration
    {
        /// <summary>
        /// TemplateId equals NoteTemplate.Id, so the registry entry and the template it creates
        /// share the correlation id.
        /// </summary>
        public string TemplateId => CorrelationId;

        public void DoRegistration(IApplicationTemplateInstanceRegistry registry, IApplication application) =>
            registry.RegisterApplicationTemplate(TemplateId, () => new NoteTemplate());
    }

    /// <summary>
    /// Always runnable and producing "A note" as note.txt at the application's root, with overwrite
    /// always; its CustomMetadata carries the shared correlation id.
    /// </summary>
    public class NoteTemplate : ITemplate, IConfigurableTemplate, ITemplateFileConfig
    {
        private IFileMetadata _fileMetadata;

        public string Id => CorrelationId;
        public IFileMetadata GetMetadata() => _fileMetadata;
        public bool CanRunTemplate() => true;
        public string RunTemplate() => "A note";
        public ITemplateFileConfig GetTemplateFileConfig() => this;
        public ITemplateBindingContext BindingContext => null;
        /// <summary>
        /// GetMetadata returns whatever the engine last passed here, and null before any call.
        /// </summary>
        public void ConfigureFileMetadata(IFileMetadata fileMetadata) => _fileMetadata = fileMetadata;
        public string FileName => "note";
        public string LocationInProject => "";
        public OverwriteBehaviour OverwriteBehaviour => OverwriteBehaviour.Always;
        public string CodeGenType => "Basic";
        public string FileExtension => "txt";
        public IDictionary<string, string> CustomMetadata { get; } = new Dictionary<string, string> { ["CorrelationId"] = CorrelationId };
    }

    /// <summary>
    /// Hands subscribed messages to the run's handlers as the messaging client does, and on the
    /// change prompt first runs OnPrompt, then confirms every change.
    /// </summary>
    private sealed class ReviewingHost : IMessagingClient
    {
        /// <summary>
        /// Handlers are keyed by message type. Deliver throws KeyNotFoundException for a type that
        /// nothing has subscribed to.
        /// </summary>
        private readonly Dictionary<Type, List<Action<object>>> _handlers = [];
        public readonly List<object> Sent = [];
        public Action OnPrompt;
        public PromptFileChangesMessage Prompt;

        /// <summary>
        /// Each add is locked, so concurrent senders cannot corrupt the list.
        /// </summary>
        public void Send(object message) { lock (Sent) Sent.Add(message); }

        public void Deliver<TMessage>(TMessage message) => _handlers[typeof(TMessage)].ForEach(x => x(message));

        public TResponse SendAndWait<TResponse>(IRequestMessage<TResponse> message) where TResponse : class
        {
            // The only request this host expects is the change prompt; any other request type
            // throws InvalidCastException here.
            Prompt = (PromptFileChangesMessage)message;
            OnPrompt();
            // Each change is confirmed with true then false. The as-cast yields null if the caller
            // asked for a different response type.
            return new ConfirmFileChangesMessage(Prompt.Changes.Select(x => new ChangeConfirmation(x.FileName, true, false)).ToList()) as TResponse;
        }

        public Action Subscribe<TMessage>(Action<TMessage> handle) where TMessage : IMessage
        {
            // The typed handler is wrapped as an object handler so that handlers of every message
            // type fit in one dictionary.
            Action<object> handler = x => handle((TMessage)x);
            (_handlers.TryGetValue(typeof(TMessage), out var list) ? list : _handlers[typeof(TMessage)] = []).Add(handler);
            // The returned unsubscribe action removes exactly this wrapper and leaves other
            // handlers of the same type in place.
            return () => _handlers[typeof(TMessage)].Remove(handler);
        }

        public void CancelWait() { }
        /// <summary>
        /// UnsubscribeAll drops every handler of every type at once.
        /// </summary>
        public void UnsubscribeAll() => _handlers.Clear();
        public void Dispose() { }
    }
}
