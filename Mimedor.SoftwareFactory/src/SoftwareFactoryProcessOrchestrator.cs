/*
 * Drives one software factory run for a single application. It enables and orders factory
 * extensions, then registers output targets, templates and decorators on an application manager.
 * It then runs the templates into output files, publishes them as proposed changes, gathers user
 * confirmations, checks license limits and commits the accepted changes. Factory extensions are
 * called at named lifecycle steps between these stages, and each stage runs inside a TaskTracker
 * task. While changes are staged, host message subscriptions let the user reprocess files, ignore
 * changes and manage deviation approvals against this run's output files; Abort and Dispose remove
 * those subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.Eventing;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.Plugins;
using Mimedor.Plugins.FactoryExtensions;
using Mimedor.Registrations;
using Mimedor.SoftwareFactory.Configuration;
using Mimedor.SoftwareFactory.Engine;
using Mimedor.SoftwareFactory.Engine.ChangeManagement;
using Mimedor.SoftwareFactory.Engine.Output;
using Mimedor.SoftwareFactory.Engine.Runtime;
using Mimedor.SoftwareFactory.Helpers;
using Mimedor.SoftwareFactory.Modules;
using Mimedor.SoftwareFactory.SharedMessaging;
using Mimedor.SoftwareFactory.Templates;
using Mimedor.Utils.Logging;
using Path = Mimedor.BralaVo.CrossPlatform.IO.Path;

namespace Mimedor.SoftwareFactory
{

#nullable enable

    internal partial class SoftwareFactoryProcessOrchestrator : IDisposable
    {
        /// <summary>
        /// Started when the orchestrator is built, so reported durations run from construction to
        /// completion, minus the time the stopwatch is paused while user confirmations are
        /// gathered.
        /// </summary>
        private readonly Stopwatch _timer = Stopwatch.StartNew();

        /// <summary>
        /// Holds every kind of registration together; each stage picks its kind with OfType and
        /// sorts it, so registration order does not depend on the order of this array.
        /// </summary>
        private readonly IRegistration[] _registrations;
        private readonly IOutputManager _outputManager;
        private readonly IFactoryExtension[] _factoryExtensions;
        private readonly SolutionManager _solutionManager;
        private readonly ISoftwareFactoryEventDispatcher _eventDispatcher;
        private readonly ISolutionContext _solutionContext;
        private readonly IOutputLog _outputLog;
        /// <summary>
        /// Null until Initialize runs; passed as-is to IDiscoverTypes extensions during Module Type
        /// Discovery.
        /// </summary>
        private IEnumerable<Type>? _discoveredTypes;
        private ITypeActivator? _typeActivator;
        /// <summary>
        /// Set by ProcessAsync to the enabled, ordered extensions and read later by
        /// ReprocessOutputFile to find transformers, so reprocessing relies on a run having
        /// started.
        /// </summary>
        private List<IFactoryExtension>? _enabledExtensions;
        /// <summary>
        /// Each action removes one host subscription made while staging changes; Abort and Dispose
        /// run them and clear the list.
        /// </summary>
        private readonly List<Action> _unsubscribes = new List<Action>();

        public SoftwareFactoryProcessOrchestrator(
            IRegistration[] registrations,
            ISolutionConfig solutionConfig,
            IOutputManager outputManager,
            IChangeManager changeManager,
            IMetadataManager metadataManager,
            ModuleConfigManager moduleConfigManager,
            IFactoryExtension[] factoryExtensions,
            IMimedorModuleResolver mimedorModuleResolver,
            ISoftwareFactoryEventDispatcher eventDispatcher,
            ISolutionContext solutionContext,
            IApplicationConfigurationProvider applicationConfigurationProvider,
            IFileSystem fileSystem,
            IExecutionOutputLog executionOutputLog,
            IOutputLog outputLog)
        {
            _registrations = registrations;
            _outputManager = outputManager;
            // Order, then Id, then the concrete type's full name give a stable order even when two
            // extensions share Order and Id; the enabled subset is later picked from this sorted
            // array.
            _factoryExtensions = factoryExtensions
                .OrderBy(x => x.Order)
                .ThenBy(x => x.Id)
                .ThenBy(x => x.GetType().FullName)
                .ToArray();
            _eventDispatcher = eventDispatcher;
            _solutionContext = solutionContext;
            _outputLog = outputLog;
            // The solution manager supplies the application configs and the application manager
            // that ProcessAsync and the deviation-log helpers work with.
            _solutionManager = new SolutionManager(
                solutionConfig,
                changeManager,
                metadataManager,
                moduleConfigManager,
                mimedorModuleResolver,
                applicationConfigurationProvider,
                executionOutputLog,
                fileSystem);
            ChangeManager = changeManager;
        }

        public IChangeManager ChangeManager { get; }

        /// <summary>
        /// Must be called before ProcessAsync; otherwise the type discovery step hands null for
        /// both the activator and the types to extensions.
        /// </summary>
        internal void Initialize(ITypeActivator typeActivator, IEnumerable<Type> discoveredTypes)
        {
            _discoveredTypes = discoveredTypes;
            _typeActivator = typeActivator;
        }

        /// <summary>
        /// Registers one output target in its own sub-task; the application manager is passed as
        /// both arguments to Register.
        /// </summary>
        public static void RegisterOutputLocation(TrackedTask task, IOutputTargetRegistration outputTarget, IApplicationManager application, CancellationToken ct = default)
        {
            task.StartSubTask($"Registering Output Target: {outputTarget}", () =>
            {
                outputTarget.Register(application, application);
            }, ct: ct);
        }

        /// <summary>
        /// Looks up the template's configuration first: disabled templates are recorded as skipped
        /// and never registered. For enabled ones, settings are applied through Configure before
        /// DoRegistration, so the registration already sees its configuration.
        /// </summary>
        public static void RegisterTemplate(TrackedTask task, ITemplateRegistration templateRegistration, IApplicationManager application, CancellationToken ct = default)
        {
            var config = application.Config.GetConfig(templateRegistration.TemplateId, PluginConfigType.Template);

            if (config.Enabled)
            {
                task.StartSubTask($"Registering Template: {TypeHelper.GetDescription(templateRegistration.GetType())}", () =>
                {
                    if (templateRegistration is ISupportsConfiguration supportsConfiguration)
                    {
                        Log.Info($"Configuring Template: {TypeHelper.GetDescription(templateRegistration.GetType())}");
                        supportsConfiguration.Configure(config.GetSettings());
                    }
                    templateRegistration.DoRegistration(application, application);
                }, ct: ct);
            }
            else
            {
                task.SkipTask($"Skipping disabled Template: {TypeHelper.GetDescription(templateRegistration.GetType())}");
            }
        }

        /// <summary>
        /// Same flow as RegisterTemplate, for application-level templates, with its own log and
        /// skip wording.
        /// </summary>
        public static void RegisterApplicationTemplate(TrackedTask task, IApplicationTemplateRegistration templateRegistration, IApplicationManager application, CancellationToken ct = default)
        {
            var config = application.Config.GetConfig(templateRegistration.TemplateId, PluginConfigType.Template);

            if (config.Enabled)
            {
                task.StartSubTask($"Registering Application Template: {TypeHelper.GetDescription(templateRegistration.GetType())}", () =>
                {
                    if (templateRegistration is ISupportsConfiguration supportsConfiguration)
                    {
                        Log.Info($"Configuring Template: {TypeHelper.GetDescription(templateRegistration.GetType())}");
                        supportsConfiguration.Configure(config.GetSettings());
                    }
                    templateRegistration.DoRegistration(application, application);
                }, ct: ct);
            }
            else
            {
                task.SkipTask($"Skipping disabled Application Template: {TypeHelper.GetDescription(templateRegistration.GetType())}");
            }
        }

        /// <summary>
        /// Unlike templates, decorators have no enabled check here, so each one is registered; its
        /// configuration is only looked up when it supports configuration.
        /// </summary>
        public static void RegisterDecorator(TrackedTask task, IDecoratorRegistration decoratorRegistration, IApplicationManager application, CancellationToken ct = default)
        {
            task.StartSubTask($"Registering Decorator: {TypeHelper.GetDescription(decoratorRegistration.GetType())}", () =>
            {
                if (decoratorRegistration is ISupportsConfiguration supportsConfiguration)
                {
                    var config = application.Config.GetConfig(decoratorRegistration.DecoratorId, PluginConfigType.Decorator);
                    supportsConfiguration.Configure(config.GetSettings());
                }
                decoratorRegistration.DoRegistration(application, application);
            }, ct: ct);
        }

        /// <summary>
        /// Reads the deviations log stored for the application's config file path; when TryLoad
        /// yields null, a new empty log bound to the same path is returned, so callers can always
        /// add entries and call Save.
        /// </summary>
        private DeviationsLogPersistable LoadDeviationsLog(string applicationId)
        {
            var application = _solutionManager.GetApplicationConfig(applicationId);
            return DeviationsLogPersistable.TryLoad(application.FilePath) ?? new DeviationsLogPersistable(application.FilePath);
        }

        /// <summary>
        /// Runs the whole pipeline synchronously and returns an already completed task on every
        /// path. It returns early, without committing, when no confirmations come back or the
        /// license check fails, and it sends a completion message in both cases.
        /// </summary>
        public Task ProcessAsync(string[] applicationIds, CancellationToken ct)
        {
            // Exactly one application id is accepted; an empty array or several ids throw before
            // any work starts.
            if (applicationIds.Length != 1)
            {
                throw new Exception("Only 1 App at a time");
            }
            ct.ThrowIfCancellationRequested();

            var applicationId = applicationIds[0];
            // The output cache is loaded from the application directory and is updated and saved
            // only after changes are committed.
            var cachedData = ApplicationOutputCachePersistable.Load(_solutionManager.GetApplicationConfig(applicationId).DirectoryPath);

            // This same list object is handed to the application manager and filled as extensions
            // are loaded below.
            var enabledExtensions = new List<IFactoryExtension>();
            _enabledExtensions = enabledExtensions;
            var application = _solutionManager.CreateApplicationManager(applicationId, cachedData, enabledExtensions);
            var applicationConfig = application.GetApplicationConfig();

            TaskTracker.StartTask("Registering Factory Extensions", (TrackedTask task) =>
            {
                Log.Info("Target Output Location: " + application.OutputRootDirectory);

                foreach (var fe in _factoryExtensions)
                {
                    // Disabled extensions are only logged; they are never added, so none of their
                    // lifecycle hooks run.
                    if (!application.Config.GetConfig(fe.Id, PluginConfigType.FactoryExtension).Enabled)
                    {
                        task.Log.Info($"Skipping disabled Factory Extension : {fe.Id}.");
                        continue;
                    }

                    task.StartSubTask($"Loading Factory Extension : {fe.Id}.", () =>
                    {
                        enabledExtensions.Add(fe);
                    }, ct: ct);
                }

                // The lambda captures the local variable, so this reassigned list is the one the
                // later steps of ProcessAsync use; _enabledExtensions is updated to match.
                enabledExtensions = enabledExtensions
                    .OrderBy(x => x.Order)
                    .ThenBy(x => x.Id)
                    .ToList();
                _enabledExtensions = enabledExtensions;
            }, _factoryExtensions.Length, ct);

            // The type argument selects which enabled extensions each action is applied to, which
            // is why fe can be used as that interface; lifecycle steps are told apart by the
            // string passed to OnStep.
            FactoryExtensionHelper.ExecuteFactoryExtensionAsTask<IExecutionLifeCycle>(enabledExtensions, "Running Factory Extensions - Start", fe => fe.OnStep(application, "Start"), ct);
            // Each extension gets the settings stored under its own Id; the cast back to
            // IFactoryExtension is needed because fe is typed as ISupportsConfiguration here.
            FactoryExtensionHelper.ExecuteFactoryExtensionAsTask<ISupportsConfiguration>(enabledExtensions, "Configuring Factory Extensions", fe =>
            {
                var settings = application.Config
                    .GetConfig(((IFactoryExtension)fe).Id, PluginConfigType.FactoryExtension)
                    .GetSettings();
                fe.Configure(settings);
            }, ct);
            FactoryExtensionHelper.ExecuteFactoryExtensionAsTask<IDiscoverTypes>(enabledExtensions, "Module Type Discovery", fe => fe.OnTypesLoaded(_typeActivator, _discoveredTypes), ct);
            FactoryExtensionHelper.ExecuteFactoryExtensionAsTask<IExecutionLifeCycle>(enabledExtensions, "Running Factory Extensions: Before Metadata Load", fe => fe.OnStep(application, "BeforeMetadataLoad"), ct);
            FactoryExtensionHelper.ExecuteFactoryExtensionAsTask<IExecutionLifeCycle>(enabledExtensions, "Running Factory Extensions: After Metadata Load", fe => fe.OnStep(application, "AfterMetadataLoad"), ct);

            TaskTracker.StartTask("Registering Output Target Providers", (TrackedTask task) =>
            {
                // Targets are sorted by type full name, and OnOutputTargetRegistrationComplete is
                // called only after every target has registered.
                foreach (var outputTarget in _registrations.OfType<IOutputTargetRegistration>().OrderBy(x => x.GetType().FullName))
                {
                    RegisterOutputLocation(task, outputTarget, application, ct);
                }
                application.OnOutputTargetRegistrationComplete();
            }, _registrations.Count(x => x is IOutputTargetRegistration), ct);

            // Runs after output targets are in place and before any template or decorator is
            // registered.
            FactoryExtensionHelper.ExecuteFactoryExtensionAsTask<IExecutionLifeCycle>(
            enabledExtensions, "Running Factory Extensions: Before Template Registrations", fe => fe.OnStep(application, "BeforeTemplateRegistrations"), ct);

            // Register the templates
            TaskTracker.StartTask("Registering Templates", (TrackedTask task) =>
            {
                // Application templates are registered before ordinary templates, and each group
                // is sorted by TemplateId.
                foreach (var templateRegistration in _registrations.OfType<IApplicationTemplateRegistration>().OrderBy(x => x.TemplateId))
                {
                    RegisterApplicationTemplate(task, templateRegistration, application, ct);
                }

                foreach (var templateRegistration in _registrations.OfType<ITemplateRegistration>().OrderBy(x => x.TemplateId))
                {
                    RegisterTemplate(task, templateRegistration, application, ct);
                }
            }, _registrations.Count(x => x is IApplicationTemplateRegistration or ITemplateRegistration), ct);

            // Register the decorators
            TaskTracker.StartTask("Registering Decorators", (TrackedTask task) =>
            {
                foreach (var decoratorRegistration in _registrations.OfType<IDecoratorRegistration>().OrderBy(x => x.DecoratorId))
                {
                    RegisterDecorator(task, decoratorRegistration, application, ct);
                }
            }, _registrations.Count(x => x is IDecoratorRegistration), ct);

            // Marks the point where all templates and decorators are registered, before any
            // template output is generated.
            FactoryExtensionHelper.ExecuteFactoryExtensionAsTask<IExecutionLifeCycle>(enabledExtensions, "Running Factory Extensions: After Template Registrations", fe => fe.OnStep(application, "AfterTemplateRegistrations"), ct);

            // Outputs are grouped by template id, so Running Templates gets one sub-task per
            // template and the number of groups as its size.
            var templateOutputs = application.GenerateTemplateOutputs().ToList();
            var templateOutputGroups = templateOutputs
                .GroupBy(x => x.Template.Id)
                .ToDictionary(x => x.Key, x => x.ToArray());

            FactoryExtensionHelper.ExecuteFactoryExtensionAsTask<IExecutionLifeCycle>(
                enabledExtensions, "Running Factory Extensions: Before Template Execution", fe => fe.OnStep(application, "BeforeTemplateExecution"), ct);

            // Running Templates
            var outputFiles = TaskTracker.StartTask("Running Templates",
                task => ExecuteTemplates(task, templateOutputGroups), templateOutputGroups.Count, ct);

            // Produce the changes to the file system
            var publishResult = TaskTracker.StartTask("Preparing Changes",
                task => _outputManager.Publish(task, applicationConfig, outputFiles, FactoryExtensionHelper.FindFactoryExtensions<ITransformOutput>(enabledExtensions).ToArray(), _outputLog),
                outputFiles.Length * 3 + 2, // Assuming average of 3 transformers 
                ct);

            // Runs after the changes are prepared but before the user is asked to confirm them.
            FactoryExtensionHelper.ExecuteFactoryExtensionAsTask<IExecutionLifeCycle>(
                enabledExtensions, "Running Factory Extensions: After Template Execution", fe => fe.OnStep(application, "AfterTemplateExecution"), ct);

            // Staging records statistics, builds the user prompt, subscribes to host messages and
            // then asks for confirmations; the confirmations become this task's result.
            var confirmations = TaskTracker.StartTask("Staging Changes", () =>
            {
                ChangeManager.TrackStatistics(outputFiles);
                // The prompt and any statistics message are stamped with the elapsed time so far;
                // statistics are only sent when GetStatistics returns a message.
                var userPrompt = TaskTracker.StartTask("Gathering statistics",
                    () =>
                    {
                        var result = ChangeManager.BuildUserPrompt(publishResult);
                        result.ExecutionDurationMs = _timer.ElapsedMilliseconds;
                        var statisticsMessage = ChangeManager.GetStatistics();
                        if (statisticsMessage != null)
                        {
                            statisticsMessage.ExecutionDurationMs = _timer.ElapsedMilliseconds;
                            FactoryContext.Instance.Host.Send(statisticsMessage);
                        }
                        return result;
                    }, 
                    ct: ct);

                // The handlers capture applicationConfig and outputFiles from this run and are
                // registered before GetConfirmationsFromUser is called, so they are in place for
                // messages arriving during that call; they stay active until Abort or Dispose.
                _unsubscribes.Add(FactoryContext.Instance.Host.Subscribe<ReprocessOutputFile>(message =>
                {
                    ReprocessOutputFile(message, applicationConfig, outputFiles);
                }));

                _unsubscribes.Add(FactoryContext.Instance.Host.Subscribe<IgnoreChangeMessage>(message =>
                {
                    _outputLog.Ignore(message.CorrelationId, message.Path, message.Notes);
                }));

                _unsubscribes.Add(FactoryContext.Instance.Host.Subscribe<UnignoreChangeMessage>(message =>
                {
                    _outputLog.Unignore(message.CorrelationId, message.Path);
                }));

                _unsubscribes.Add(FactoryContext.Instance.Host.Subscribe<ApproveDeviation>(message =>
                {
                    ApproveDeviationAndPersist(message, applicationConfig, outputFiles);
                }));

                _unsubscribes.Add(FactoryContext.Instance.Host.Subscribe<RevokeDeviationApproval>(message =>
                {
                    RevokeDeviationApprovalAndPersist(message, applicationConfig, outputFiles);
                }));

                _unsubscribes.Add(FactoryContext.Instance.Host.Subscribe<UpdateDeviationNotes>(message =>
                {
                    UpdateDeviationNotesAndPersist(message, applicationConfig, outputFiles);
                }));

                // The stopwatch is paused around GetConfirmationsFromUser, so the time spent there
                // is not counted in the reported execution time.
                _timer.Stop();
                var result = ChangeManager.GetConfirmationsFromUser(userPrompt);
                _timer.Start();

                return result;
            }, ct: ct);

            // A null result means nothing is to be committed: the run is reported as successful
            // and ends without the commit steps or the later lifecycle hooks.
            if (confirmations == null)
            {
                TaskTracker.StartTask("Execution Completed", task =>
                {
                    task.Log.Info("No confirmation received.");

                    _timer.Stop();
                    FactoryContext.Instance.Host.Send(new FactoryExecutionCompletedMessage
                    {
                        ExecutionTimeMilliseconds = _timer.ElapsedMilliseconds,
                        IsSuccessful = true
                    });
                }, ct: ct);
                return Task.CompletedTask;
            }

            // Only reached when confirmations exist; it runs before the license check, so
            // extensions see this step even when the commit is then stopped.
            FactoryExtensionHelper.ExecuteFactoryExtensionAsTask<IExecutionLifeCycle>(
                enabledExtensions, "Running Factory Extensions: Before Commit Changes", fe => fe.OnStep(application, "BeforeCommitChanges"), ct);

            // Every output file is reported to the validator; the task result is true when the
            // license is not valid, and in that case a failed completion message is sent inside
            // the task.
            var checkLicense = TaskTracker.StartTask("Validating license", () =>
            {
                var licenseValidator = new LicenseLimitationValidator(FactoryContext.Instance.LicenseDetails);
                foreach (var changeProposition in outputFiles)
                {
                    licenseValidator.NotifyOfOutput(changeProposition);
                }

                var invalidLicense = !licenseValidator.IsValid();
                if (invalidLicense)
                {
                    Log.Failure("Software Factory Execution terminated due to license restrictions.");
                    _timer.Stop();
                    FactoryContext.Instance.Host.Send(new FactoryExecutionCompletedMessage
                    {
                        ExecutionTimeMilliseconds = _timer.ElapsedMilliseconds,
                        IsSuccessful = false
                    });
                }

                return invalidLicense;
            }, ct: ct);

            // Stops before committing when the license check failed; the completion message has
            // already been sent.
            if (checkLicense)
            {
                return Task.CompletedTask;
            }

            // Changes are committed first, then the output log, the output cache and the
            // deviations log are saved from the same confirmations, and statistics are sent last.
            // The size passed is the number of confirmations with PerformChange set.
            TaskTracker.StartTask("Committing Changes", task =>
            {
                ChangeManager.CommitChanges(task, confirmations, new CommitChangesOptions
                {
                    UpdatePreviousOutput = true
                });
                _outputLog.Save();

                // The cache records the confirmations, output files and installed modules that
                // were in place for this run.
                cachedData.Update(confirmations, outputFiles, application.InstalledModules);
                cachedData.Save();

                // The deviations log is read again after the commit and updated from the confirmed
                // changes before it is saved.
                var deviationLog = LoadDeviationsLog(applicationId);
                UpdateDeviations(deviationLog, confirmations, outputFiles, applicationConfig);
                deviationLog.Save();

                var statisticsMessage = ChangeManager.GetStatistics();
                if (statisticsMessage != null)
                {
                    statisticsMessage.ExecutionDurationMs = _timer.ElapsedMilliseconds;
                    FactoryContext.Instance.Host.Send(statisticsMessage);
                }

            }, confirmations.Confirmations.Count(x => x.PerformChange), ct);

            // The cache is saved a second time after the AfterCommitChanges hooks have run.
            TaskTracker.StartTask("Finalizing Execution", () =>
            {
                FactoryExtensionHelper.ExecuteFactoryExtensionAsTask<IExecutionLifeCycle>(
                    enabledExtensions, "Running Factory Extensions: After Commit Changes", fe => fe.OnStep(application, "AfterCommitChanges"), ct);

                cachedData.Save();
            }, ct: ct);

            // Stops the stopwatch for good and reports success with the total elapsed time.
            TaskTracker.StartTask("Execution Completed", () =>
            {
                _timer.Stop();
                FactoryContext.Instance.Host.Send(new FactoryExecutionCompletedMessage
                {
                    ExecutionTimeMilliseconds = _timer.ElapsedMilliseconds,
                    IsSuccessful = true
                });
            }, ct: ct);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Matches the output file on an exact TargetFilePath comparison; an unmatched path is only
        /// logged, and SingleOrDefault throws if several files share the path. The file is reset
        /// and the enabled transformers are run on it again.
        /// </summary>
        private void ReprocessOutputFile(ReprocessOutputFile message, IApplicationConfig application, IEnumerable<IOutputFile> outputFiles)
        {
            var outputFile = outputFiles.SingleOrDefault(x => x.TargetFilePath == message.ChangedFilePath);
            if (outputFile == null)
            {
                Log.Warning($"Could not find output file for transformation: {message.ChangedFilePath}");
                return;
            }
            outputFile.Reset();
            _outputManager.RerunTransformers(outputFile, application.FilePath, FactoryExtensionHelper.FindFactoryExtensions<ITransformOutput>(_enabledExtensions!).ToArray());
        }

        /// <summary>
        /// Sets the notes on the file's deviation entry, creating the entry from the current output
        /// when the log has none, then saves and notifies listeners that the file changed. Single
        /// throws when no output file, or several, carry the correlation id.
        /// </summary>
        private void UpdateDeviationNotesAndPersist(UpdateDeviationNotes message, IApplicationConfig application, IEnumerable<IOutputFile> outputFiles)
        {
            var outputFile = outputFiles.Single(x => x.CorrelationId == message.CorrelationId);
            var deviationsLog = LoadDeviationsLog(application.Id);
            if (!deviationsLog.GetFilesByCorrelationId().TryGetValue(message.CorrelationId, out var deviation))
            {
                // Found no log, verify it anyway against the current output
                deviation = CreateDeviation(outputFile, application);
                deviationsLog.Files.Add(deviation);
            }

            deviation.Notes = message.Notes;
            deviationsLog.Save();

            _outputManager.SendFileSystemChangedMessage(outputFile, application.FilePath, _outputLog);
        }

        /// <summary>
        /// Revokes the approval of a logged deviation; when the log has no entry for the
        /// correlation id, nothing is saved and no message is sent.
        /// </summary>
        private void RevokeDeviationApprovalAndPersist(RevokeDeviationApproval message, IApplicationConfig application, IEnumerable<IOutputFile> outputFiles)
        {
            var outputFile = outputFiles.Single(x => x.CorrelationId == message.CorrelationId);
            var deviationsLog = LoadDeviationsLog(application.Id);
            if (!deviationsLog.GetFilesByCorrelationId().TryGetValue(message.CorrelationId, out var deviation))
            {
                // Nothing to revoke
                return;
            }

            deviation.RevokeApproval();
            deviationsLog.Save();

            _outputManager.SendFileSystemChangedMessage(outputFile, application.FilePath, _outputLog);
        }

        /// <summary>
        /// Approves a file's current deviations, creating the log entry when needed, records the
        /// approver taken from FactoryContext, saves the log and notifies listeners.
        /// </summary>
        private void ApproveDeviationAndPersist(ApproveDeviation message, IApplicationConfig application, IEnumerable<IOutputFile> outputFiles)
        {
            var outputFile = outputFiles.Single(x => x.CorrelationId == message.CorrelationId);
            var deviationsLog = LoadDeviationsLog(application.Id);
            if (!deviationsLog.GetFilesByCorrelationId().TryGetValue(message.CorrelationId, out var deviation))
            {
                // Found no log, verify it anyway against the current output
                deviation = CreateDeviation(outputFile, application);
                deviationsLog.Files.Add(deviation);
            }

            // Live deviations on the output file take precedence; only when Deviations is null are
            // the count and the hash taken from the logged entry. For example, a null Deviations
            // with a logged count of 2 approves 2 deviations under the logged hash.
            var deviationsCount = outputFile.Deviations?.Count ?? deviation.Count;
            var deviationsHash = outputFile.Deviations != null ? outputFile.DeviationsHash : deviation.DeviationsHash;
            // The approval also stores a hash of the file's current content, computed with
            // SecureHash.
            var newContentHash = HashingHelper.SecureHash(outputFile.Content, "\n");

            var accountName = FactoryContext.Instance.UserAccountName;
            var displayName = FactoryContext.Instance.UserDisplayName;

            deviation.Approve(deviationsCount, deviationsHash, newContentHash, accountName, displayName);
            deviationsLog.Save();

            _outputManager.SendFileSystemChangedMessage(outputFile, application.FilePath, _outputLog);
        }

        /// <summary>
        /// Gives the target path relative to the folder formed by combining the application
        /// directory with its output location.
        /// </summary>
        private static string GetRelativeOutputPath(IApplicationConfig application, IReadOnlyOutputFile outputFile)
        {
            return Path.GetRelativePath(Path.Combine(application.DirectoryPath, application.OutputLocation), outputFile.TargetFilePath);
        }

        /// <summary>
        /// Builds a new log entry keyed by the file's correlation id and filled from the file's
        /// current deviation count and hash, its hash for the deviations log and the current user.
        /// </summary>
        private static FileDeviationPersistable CreateDeviation(IOutputFile outputFile, IApplicationConfig application)
        {
            var relativeFilePath = GetRelativeOutputPath(application, outputFile);
            var deviation = new FileDeviationPersistable()
            {
                CorrelationId = outputFile.CorrelationId
            };
            deviation.Update(relativeFilePath, outputFile.Deviations.Count, outputFile.DeviationsHash,
                null, outputFile.GetFileHashForDeviationsLog(), FactoryContext.Instance.UserAccountName,
                FactoryContext.Instance.UserDisplayName);
            return deviation;
        }

        /// <summary>
        /// Runs each template group in its own sub-task and collects one output file per target
        /// path. Paths are compared in lower case, so two outputs whose paths differ only by case
        /// count as a clash and throw an error that names both templates. Outputs whose
        /// CanRunTemplate is false are skipped and never recorded, so they cannot clash.
        /// </summary>
        private IOutputFile[] ExecuteTemplates(TrackedTask task, Dictionary<string, ITemplateOutput[]> outputGroups)
        {
            var outputFilesByTargetPath = new Dictionary<string, IOutputFile>();
            foreach (var (templateId, templateOutputs) in outputGroups)
            {
                task.StartSubTask($"Running Template: {templateId}", subTask =>
                {
                    foreach (var templateOutput in templateOutputs)
                    {
                        var templateFullLocationPathWithFileName = templateOutput.FileMetadata.GetFullLocationPathWithFileName();
                        var fullLocationPathWithFileNameNormalized = templateFullLocationPathWithFileName.ToLowerInvariant();

                        if (!templateOutput.CanRunTemplate())
                        {
                            subTask.SkipTask($"Skipped: Running Template Instance: {templateFullLocationPathWithFileName}");
                            continue;
                        }

                        if (outputFilesByTargetPath.TryGetValue(fullLocationPathWithFileNameNormalized, out var existingOutput))
                        {
                            throw new Exception($"More than one template registration is trying to output to the same path.\n    Path: {templateFullLocationPathWithFileName}\n    Previous Template: {existingOutput.Template}\n    Current Template: {templateOutput.Template}");
                        }

                        subTask.StartSubTask($"Running Template Instance: {templateFullLocationPathWithFileName}", () =>
                        {
                            // The output file is built and stored only after the clash check,
                            // keyed by the lower-cased path.
                            outputFilesByTargetPath.Add(fullLocationPathWithFileNameNormalized, GetOutputFile(templateOutput));
                        });
                    }
                }, templateOutputs.Length);
            }

            return [.. outputFilesByTargetPath.Values];
        }

        /// <summary>
        /// Pairs the template output with the file previously logged for its correlation id and
        /// path, or null when none is found, and wraps it as a binary or a text output file.
        /// Project is set only for project outputs.
        /// </summary>
        private IOutputFile GetOutputFile(ITemplateOutput templateOutput)
        {
            if (!_outputLog.TryGetPreviousFile(templateOutput.CorrelationId, templateOutput.FileMetadata.GetFullLocationPathWithFileName(), out var previousOutputFile))
            {
                previousOutputFile = null;
            }

            if (templateOutput is ITemplateBinaryOutput)
            {
                return new OutputBinaryFile(
                    (templateOutput as IProjectOutput)?.Project,
                    templateOutput,
                    previousOutputFile,
                    _eventDispatcher,
                    _solutionContext);
            }

            return new OutputFile(
                (templateOutput as IProjectOutput)?.Project,
                templateOutput,
                previousOutputFile,
                _eventDispatcher,
                _solutionContext);
        }

        /// <summary>
        /// Cancels the host's pending wait and then removes all message subscriptions; clearing the
        /// list means a later Dispose does not run the same unsubscribe actions again.
        /// </summary>
        public void Abort()
        {
            FactoryContext.Instance.Host.CancelWait();
            _unsubscribes.ForEach(x => x());
            _unsubscribes.Clear();
        }

        /// <summary>
        /// Removes the message subscriptions without cancelling the host's wait.
        /// </summary>
        public void Dispose()
        {
            _unsubscribes.ForEach(x => x());
            _unsubscribes.Clear();
        }
    }
}
