/*
 * Tests the engine at three levels against a temporary solution whose application has the
 * Test.Factory module installed. The first test runs in process through module restore, assembly
 * loading and a full orchestrated run. The second checks the licence validator on its own. The
 * last two start the two host executables as child processes and drive them by messages.
 * CreateSolutionWithModule lays out the solution, the installed-modules list and the cached module
 * folder holding the dll, its spec and its manifest. Run starts a host through Agent, which
 * records every received message and lets each test's callback reply and decide when the exchange
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.Registrations;
using Mimedor.SoftwareFactory;
using Mimedor.SoftwareFactory.Configuration;
using Mimedor.SoftwareFactory.Engine;
using Mimedor.SoftwareFactory.Engine.ChangeManagement;
using Mimedor.SoftwareFactory.Engine.Metadata;
using Mimedor.SoftwareFactory.Engine.Output;
using Mimedor.SoftwareFactory.Engine.Runtime;
using Mimedor.SoftwareFactory.Eventing;
using Mimedor.SoftwareFactory.Modules;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.SoftwareFactory.SharedMessaging.ModuleTasks;
using Xunit;

namespace Mimedor.SoftwareFactory.Tests;

/// <summary>
/// The constructor runs once per test because xUnit creates a new instance for each, so every test
/// starts with its own root and file system instance.
/// </summary>
public class SoftwareFactoryTests : IDisposable
{
    /// <summary>
    /// With both permissions and a 1000-byte output, the validator test shows that a limit of 1000
    /// passes.
    /// </summary>
    private static readonly string[] Permissions = ["canRunSoftwareFactory", "canApplySoftwareFactoryChanges"];
    private readonly string _root = Directory.CreateTempSubdirectory("sf-tests").FullName;

    public SoftwareFactoryTests()
    {
        // FileSystem.Instance is process-wide, so it is replaced before each test.
        FileSystem.Instance = new CachingFileSystem();
    }

    public void Dispose()
    {
        try { Directory.Delete(_root, true); } catch (IOException) { }
    }

    /// <summary>
    /// Runs the engine from after the licence check: the installed module is found intact by the
    /// restore, its template registration is loaded, its template runs, the change is confirmed
    /// through the host, and the file and output log are written.
    /// </summary>
    [Fact]
    public async Task A_run_writes_the_module_templates_file_and_its_output_log()
    {
        // The module's files are placed in the solution's modules cache beforehand, so the restore
        // below finds them in place.
        var (solution, application) = CreateSolutionWithModule();
        var host = new RecordingHost();
        FactoryContext.Set(new FactoryContext(host, application.AbsolutePath, solution.AbsolutePath, "Tester", "tester",
            new LicenseDetails("tester", "Tester", -1, "Test", Permissions, null), null, false));
        var context = new StaticSolutionContext(solution, application);
        // RestoreModules is asserted to return true, with client version 4.5.25. Its two progress
        // callbacks forward tasks and subtasks to TaskTracker, ignoring the extra arguments.
        Assert.True(ModuleManagerHelper.Resolve(context).RestoreModules([application.Id], "4.5.25",
            (name, action, count, _, _, _) => TaskTracker.StartTask(name, action, count), (name, action, count, _) => TaskTracker.StartSubTask(name, action, count)));
        var moduleConfig = new ModuleConfigManager(context);
        // One plugin configuration is built per installed module, pointing at its lib folder named
        // Id.Version. For Test.Factory 1.0.0 that is Test.Factory.1.0.0/lib, the folder
        // CreateSolutionWithModule creates, with each listed file's name and type filters.
        var loader = new ManifestLoader(moduleConfig.GetModuleInfo(application.Id)
            .Select(x => new PluginConfiguration(x.Id, x.Version, Path.Combine(solution.ModulesCacheAbsolutePath, $"{x.Id}.{x.Version}", "lib"),
                x.Files.Select(f => new PluginConfigurationAssembly(Path.GetFileName(f.Src), f.TypeFilters)).ToList())).ToList());
        // The assemblies are loaded under a tracked task before their exported types are read.
        TaskTracker.StartTask("Loading", loader.LoadAssemblies);
        var types = loader.GetExportedTypes().ToArray();
        var dispatcher = new SoftwareFactoryEventDispatcher();
        var outputLog = new OutputLog(context);
        var watcher = new OutputFileWatcher(FileSystem.Instance);
        var changeManager = new InteractiveElectronChangeManager(dispatcher, context, watcher, outputLog);
        var solutionConfig = new SolutionConfig(context);
        // Every exported type assignable to IRegistration is created through its parameterless
        // constructor. The resolver gets the loader's map from assembly to module.
        var orchestrator = new SoftwareFactoryProcessOrchestrator(
            types.Where(typeof(IRegistration).IsAssignableFrom).Select(x => (IRegistration)Activator.CreateInstance(x)).ToArray(),
            solutionConfig, new OutputManager(dispatcher, watcher, changeManager, context), changeManager, new MetadataManager(solutionConfig),
            moduleConfig, [], new MimedorModuleResolver(loader.AssemblyModuleMap), dispatcher, context,
            new ApplicationConfigurationProvider(application.Id, solutionConfig), FileSystem.Instance, new PreviousExecutionOutputLogAdapter(outputLog), outputLog);
        // Unlike the review test, Initialize gets every exported type from the loaded module.
        orchestrator.Initialize(null, types);

        await orchestrator.ProcessAsync([application.Id], default);

        Assert.True(host.Sent.OfType<FactoryExecutionCompletedMessage>().Single().IsSuccessful);
        // GreetingTemplate puts the application's name, App, into its text.
        Assert.Equal("Hello from App", File.ReadAllText(Path.Combine(application.DirectoryPath, "greeting.txt")));
        // The output log is read back from disk, and Single requires exactly one logged file.
        var logged = OutputLogPersistable.TryLoad(application.AbsolutePath).Files.Single();
        Assert.Equal(("greeting.txt", "Test.Factory.Greeting"), (logged.RelativePath, logged.CorrelationId));
    }

    [Fact]
    public void The_licence_limits_refuse_changes_without_the_apply_permission_or_over_the_byte_limit()
    {
        // DispatchProxy builds an IOutputFile in which every call is answered by
        // ContentLength.Invoke.
        var output = DispatchProxy.Create<Mimedor.Engine.IOutputFile, ContentLength>();
        // With output of 1000, a limit of 1000 and both permissions passes.
        Assert.True(Validate(new LicenseDetails("a", "A", 1000, "Test", Permissions, null), output));
        // Without the apply permission the licence fails even with -1 as its limit.
        Assert.False(Validate(new LicenseDetails("a", "A", -1, "Test", ["canRunSoftwareFactory"], null), output));
        // A limit of 999 fails against output of 1000.
        Assert.False(Validate(new LicenseDetails("a", "A", 999, "Test", Permissions, null), output));

        static bool Validate(LicenseDetails details, Mimedor.Engine.IOutputFile output)
        {
            // Each licence gets a new validator that is told of the output before IsValid is
            // asked.
            var validator = new LicenseLimitationValidator(details);
            validator.NotifyOfOutput(output);
            return validator.IsValid();
        }
    }

    /// <summary>
    /// The host is started as the agent starts it: the pipes connect (a message each way), the
    /// execution context is asked for and returned, and a token signed by another key is refused
    /// with a failed completion.
    /// </summary>
    [Fact]
    public async Task The_factory_host_refuses_a_token_not_signed_by_the_embedded_certificate()
    {
        // The module is laid out on disk, but the host is expected to stop at the token check.
        var (solution, application) = CreateSolutionWithModule();
        // The callback answers the host's context request with a foreign token, and the exchange
        // ends when a completion message arrives.
        var agent = await Run("Mimedor.SoftwareFactory.Host", (message, self) =>
        {
            if (message is ExecutionContextRequest)
            {
                self.Send(new ExecutionContextResponse { TaskId = "task", ApplicationId = application.Id, IslnFile = solution.AbsolutePath, AccessToken = ForeignToken(), ClientVersion = "4.5.25" });
            }
            return message is FactoryExecutionCompletedMessage;
        });

        Assert.Contains(agent.Received, x => x is ClientConnectedMessage);
        // The licence refusal reaches the agent as an error message whose text is checked.
        Assert.Contains(agent.Received, x => x is ErrorMessage error && error.Message.Contains("Could not validate license information"));
        // First is used because the callback ends the exchange at the first completion message.
        Assert.False(agent.Received.OfType<FactoryExecutionCompletedMessage>().First().IsSuccessful);
    }

    [Fact]
    public async Task The_module_tasks_host_runs_a_module_task_a_version_migration_and_an_install_migration()
    {
        var (solution, application) = CreateSolutionWithModule();
        // Each reply is triggered by the previous step's message: context request, then ready,
        // then task completed, then the first migration completed.
        var agent = await Run("Mimedor.ModuleTasks.Host", (message, self) =>
        {
            switch (message)
            {
                case ModuleTaskExecutionContextRequest:
                    self.Send(new ModuleTaskExecutionContextResponse { ContextId = "context", ApplicationId = application.Id, IslnFile = solution.AbsolutePath, ClientVersion = "4.5.25" });
                    break;
                case ModuleTaskAgentReadyMessage:
                    self.Send(new ExecuteModuleTaskCommandMessage { TaskId = "task", TaskTypeId = "Test.Factory.Echo", Arguments = ["a", "b"] });
                    break;
                case ModuleTaskExecutionCompletedEventMessage:
                    // The version migration runs from 1.0.0 to 1.1.0, the version Migration110
                    // declares.
                    self.Send(new RunModuleMigrationsCommand { TaskId = "migration", ModuleId = "Test.Factory", FromVersion = "1.0.0", ToVersion = "1.1.0" });
                    break;
                // The property pattern on TaskId tells the version migration's completion apart
                // from the install migration's.
                case ModuleMigrationsCompletedCommand { TaskId: "migration" }:
                    self.Send(new RunModuleOnInstallMigrationCommand { TaskId = "install", ModuleId = "Test.Factory" });
                    break;
            }
            // The exchange also ends on any failure message, so a failure surfaces at once instead
            // of after the two-minute wait.
            return message is ModuleMigrationsCompletedCommand { TaskId: "install" } or ModuleMigrationFailedEventMessage or ModuleTaskInitializationFailed or ModuleTaskExecutionFailedEventMessage;
        });

        // If initialization failed, this assert lists the failure's exceptions in its message.
        Assert.Empty(agent.Received.OfType<ModuleTaskInitializationFailed>().Select(x => x.Exception));
        Assert.DoesNotContain(agent.Received, x => x is ModuleTaskInitializationFailed or ModuleTaskExecutionFailedEventMessage or ModuleMigrationFailedEventMessage);
        // EchoTask joins the arguments a and b with a comma.
        Assert.Equal("a,b", agent.Received.OfType<ModuleTaskExecutionCompletedEventMessage>().Single().ResultJson);
        // Migration110.Up writes its version to migrated.txt beside the application file.
        Assert.Equal("1.1.0", File.ReadAllText(Path.Combine(application.DirectoryPath, "migrated.txt")));
        // OnInstall writes the module id to installed.txt.
        Assert.Equal("Test.Factory", File.ReadAllText(Path.Combine(application.DirectoryPath, "installed.txt")));
    }

    private (SolutionPersistable, ApplicationPersistable) CreateSolutionWithModule()
    {
        var solution = SolutionPersistable.Create("Sln", null, null, null, Path.Combine(_root, "Sln.isln"));
        var application = ApplicationPersistable.Create(Path.Combine(_root, "App", "App.application.config"), "App", null, "", null, null);
        application.SaveAllChanges(false);
        solution.AddApplicationReference(application);
        solution.Save();
        // The application's modules.config lists Test.Factory 1.0.0.
        new InstalledModules(Path.Combine(_root, "App", "modules.config")) { Modules = [new InstalledModule("Test.Factory", "1.0.0", true, false, false, false, false, null)] }.Save();
        // The folder name Test.Factory.1.0.0/lib matches the path the in-process test builds from
        // the module list.
        var lib = Directory.CreateDirectory(Path.Combine(solution.ModulesCacheAbsolutePath, "Test.Factory.1.0.0", "lib")).FullName;
        // Test.Factory.dll is taken from the test's own output folder.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Test.Factory.dll"), Path.Combine(lib, "Test.Factory.dll"));
        // The spec and the manifest sit one level above lib and both list the dll; the manifest
        // also lists the spec.
        File.WriteAllText(Path.Combine(lib, "..", "Test.Factory.imodspec"),
            "<package><id>Test.Factory</id><version>1.0.0</version><files><file src=\"lib/Test.Factory.dll\" /></files></package>");
        File.WriteAllText(Path.Combine(lib, "..", "manifest.xml"),
            "<Manifest><Files><File Path=\"lib/Test.Factory.dll\" /><File Path=\"Test.Factory.imodspec\" /></Files></Manifest>");
        return (SolutionPersistable.Load(solution.AbsolutePath), application);
    }

    /// <summary>
    /// The token is signed with a newly generated 2048-bit RSA key. It carries the run permission,
    /// a description and -1 as its byte limit, and it expires an hour ahead, so its signature is
    /// what the host must reject.
    /// </summary>
    private static string ForeignToken()
    {
        var credentials = new SigningCredentials(new RsaSecurityKey(RSA.Create(2048)), SecurityAlgorithms.RsaSha256);
        return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
            claims: [new Claim("permissions", "canRunSoftwareFactory"), new Claim("licenseDescription", "Test"), new Claim("licenseOutputByteLimit", "-1")],
            expires: DateTime.UtcNow.AddHours(1), signingCredentials: credentials));
    }

    /// <summary>
    /// Starts the host from its build folder and answers it until done says the exchange is over.
    /// </summary>
    private static async Task<Agent> Run(string host, Func<IMessage, Agent, bool> done)
    {
        // The path goes five levels up from the test output folder, then into
        // host/bin/<configuration>/net10.0. The configuration is taken from the output folder's
        // parent: for .../bin/Debug/net10.0/ the trailing separator is trimmed, GetDirectoryName
        // gives .../bin/Debug and GetFileName gives Debug.
        var folder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", host, "bin",
            Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/', '\\'))), "net10.0"));
        var agent = new Agent(Path.Combine(folder, host + ".dll"), done);
        // Errors reported by the process manager fault the wait instead of leaving it hanging.
        agent.Run(e => agent.Finished.TrySetException(e));
        // WaitAsync throws TimeoutException if the exchange has not ended within two minutes.
        await agent.Finished.Task.WaitAsync(TimeSpan.FromMinutes(2));
        agent.Stop();
        return agent;
    }

    /// <summary>
    /// The host is started as dotnet with the host folder as working directory, passing the quoted
    /// dll path, "False" and this process's id.
    /// </summary>
    private sealed class Agent(string hostDll, Func<IMessage, Agent, bool> done)
        : ProcessManager("dotnet", Path.GetDirectoryName(hostDll), [$"\"{hostDll}\"", "False", Environment.ProcessId.ToString()])
    {
        public readonly List<IMessage> Received = [];
        /// <summary>
        /// Continuations run asynchronously, so the awaiting test does not resume on the thread
        /// that called Dispatch.
        /// </summary>
        public readonly TaskCompletionSource Finished = new(TaskCreationOptions.RunContinuationsAsynchronously);

        protected override void Dispatch(IMessage message)
        {
            // Every message is recorded before the callback runs, including the one that ends the
            // exchange.
            lock (Received) Received.Add(message);
            // TrySetResult ignores any messages that arrive after the exchange has already ended.
            if (done(message, this)) Finished.TrySetResult();
        }
    }

    /// <summary>
    /// An output file whose only member answers ContentLength with 1000.
    /// </summary>
    public class ContentLength : DispatchProxy
    {
        /// <summary>
        /// Every call through the proxy returns 1000, whatever the method or arguments.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args) => 1000;
    }

    /// <summary>
    /// Records sent messages and confirms prompts. It keeps no subscriptions, so nothing is ever
    /// delivered to the run's handlers.
    /// </summary>
    private sealed class RecordingHost : IMessagingClient
    {
        public readonly List<object> Sent = [];
        public void Send(object message) { lock (Sent) Sent.Add(message); }

        /// <summary>
        /// Confirms every prompted change, as the user would in the agent's UI.
        /// </summary>
        public TResponse SendAndWait<TResponse>(IRequestMessage<TResponse> message) where TResponse : class =>
            new ConfirmFileChangesMessage(((PromptFileChangesMessage)message).Changes.Select(x => new ChangeConfirmation(x.FileName, true, false)).ToList()) as TResponse;

        public Action Subscribe<TMessage>(Action<TMessage> handle) where TMessage : IMessage => () => { };
        public void CancelWait() { }
        public void UnsubscribeAll() { }
        public void Dispose() { }
    }
}
