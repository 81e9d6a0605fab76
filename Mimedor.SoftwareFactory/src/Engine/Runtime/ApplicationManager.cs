/*
 * Holds the output targets and template registrations of one application during a generation run,
 * and answers the lookups that templates make against each other. Output targets are registered
 * first, and template registration then searches them for those that output a given template id.
 * Each created instance is configured with file metadata, added to its target and indexed by
 * template id, role, metadata model id and model object in shared dictionaries. Decorators are
 * attached only to instances already registered at that point. GenerateTemplateOutputs wraps every
 * application-level and target-level instance for output, while the Find and TemplateExists
 * methods query the dictionaries, filtered by accessibility from a given output target.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.Eventing;
using Mimedor.BralaVo.Agent.Persistence.Output;
using Mimedor.BralaVo.CrossCutting;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.Metadata.Models;
using Mimedor.Plugins;
using Mimedor.Plugins.FactoryExtensions;
using Mimedor.Registrations;
using Mimedor.SoftwareFactory.Configuration;
using Mimedor.SoftwareFactory.Engine;
using Mimedor.SoftwareFactory.Engine.ChangeManagement;
using Mimedor.SoftwareFactory.Eventing;
using Mimedor.SoftwareFactory.Modules;
using Mimedor.SoftwareFactory.Templates;
using Mimedor.SoftwareFactory.Templates.Outputs;
using Mimedor.Templates;
using Mimedor.Utils;
using IOutputCache = Mimedor.Engine.IOutputCache;
using Logging = Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory.Engine.Runtime
{
    /// <summary>
    /// One object serves as the template, decorator, application-template and output-target
    /// registry, so every registration path fills the same set of lookup dictionaries below.
    /// </summary>
    internal class ApplicationManager : IApplicationManager,
                                        ITemplateInstanceRegistry,
                                        IDecoratorRegistry,
                                        IApplicationTemplateInstanceRegistry,
                                        IOutputTargetRegistry
    {
        private readonly IApplicationConfig _application;
        private readonly List<ITemplate> _applicationTemplateInstances = new();
        /// <summary>
        /// Per template id: every instance registered under that id, plus the set of output targets
        /// holding them. Filled only by the output-target registration path, so application
        /// templates never appear here.
        /// </summary>
        private readonly Dictionary<string, (IList<ITemplate> TemplateInstances, ISet<IOutputTargetManager> OutputTargets)> _templateInstancesAndOutputTargetsByTemplateId = new();
        /// <summary>
        /// Role-to-templates index; together with the next field it forms a two-way map that
        /// RegisterTemplateInRole keeps in step.
        /// </summary>
        private readonly Dictionary<string, ISet<ITemplate>> _templatesByRole = new();
        private readonly Dictionary<ITemplate, ISet<string>> _rolesForTemplate = new();
        /// <summary>
        /// Keyed by template id and metadata model id; only instances whose model is an
        /// IMetadataModel with a non-null Id are added.
        /// </summary>
        private readonly Dictionary<(string TemplateId, string MetadataModelId), ISet<ITemplate>> _templatesByTemplateIdAndModelId = new();
        /// <summary>
        /// Keyed by template id and the model object itself, so matching relies on the model's own
        /// equality.
        /// </summary>
        private readonly Dictionary<(string TemplateId, object Model), ISet<ITemplate>> _templatesByTemplateIdAndModel = new();
        /// <summary>
        /// Although the first tuple element is named TemplateId, RegisterTemplateInRoleForModel
        /// stores a role string in it.
        /// </summary>
        private readonly Dictionary<(string TemplateId, string MetadataModelId), ISet<ITemplate>> _templatesByRoleAndModelId = new();
        private readonly Dictionary<(string TemplateId, object Model), ISet<ITemplate>> _templatesByRoleAndModel = new();
        /// <summary>
        /// Maps each target-level instance to the target it was registered with. Dictionary.Add
        /// means the same instance object cannot be registered twice.
        /// </summary>
        private readonly Dictionary<ITemplate, IOutputTargetManager> _templateToOutputTargetMap = new Dictionary<ITemplate, IOutputTargetManager>();
        /// <summary>
        /// Keyed by the generic type argument used at registration plus a caller-chosen key.
        /// </summary>
        private readonly Dictionary<(Type Type, object Key), object> _instanceRegistry = new Dictionary<(Type Type, object Key), object>();
        private readonly ISolutionManager _solutionManager;
        private readonly ApplicationModuleConfigManager _applicationModuleConfigManager;
        private readonly IMimedorModuleResolver _mimedorModuleResolver;
        private readonly IApplicationConfigurationProvider _applicationConfigurationProvider;
        private readonly IEnumerable<IFactoryExtension> _factoryExtensions;
        private readonly IExecutionOutputLog _executionOutputLog;
        private readonly OutputTargetEventEmitter _outputTargetEventEmitter;
        private readonly OutputTargets _outputTargets = new OutputTargets();
        /// <summary>
        /// Null until OutputRootDirectory is first read, then cached for the manager's lifetime.
        /// </summary>
        private string _outputRootDirectory;

        public ApplicationManager(
            IApplicationConfig application,
            ISolutionManager solutionManager,
            IChangeManager changeManager,
            IMetadataManager metadataManager,
            ApplicationModuleConfigManager moduleConfigManager,
            ApplicationOutputCachePersistable outputCache,
            IMimedorModuleResolver mimedorModuleResolver,
            IApplicationConfigurationProvider applicationConfigurationProvider,
            IEnumerable<IFactoryExtension> factoryExtensions,
            IExecutionOutputLog executionOutputLog,
            IFileSystem fileSystem)
        {
            ChangeManager = changeManager;
            MetadataManager = metadataManager;
            FileSystem = fileSystem;
            _applicationModuleConfigManager = moduleConfigManager;
            _mimedorModuleResolver = mimedorModuleResolver;
            _applicationConfigurationProvider = applicationConfigurationProvider;
            _factoryExtensions = factoryExtensions;
            _executionOutputLog = executionOutputLog;
            _application = application;
            _solutionManager = solutionManager;
            // The emitter gets the same OutputTargets collection that registration fills, so it
            // sees targets added later.
            _outputTargetEventEmitter = new OutputTargetEventEmitter(_outputTargets);
            // The persisted cache is wrapped so callers only get the comparison and invalidation
            // operations of IOutputCache.
            OutputCache = new OutputCacheImplementation(outputCache);
            EventDispatcher = new EventDispatcher();
            // Kept null so the root directory is computed lazily, from the application config, on
            // first use.
            _outputRootDirectory = null;
        }

        public string Id => _application.Id;
        public string Name => _application.Name;

        public string SolutionName => _solutionManager.SolutionName;

        public string Description => _application.Description;

        public IIconModel Icon => _application.Icon;

        /// <summary>
        /// Exposes the targets registered through RegisterOutputTarget, including those added
        /// through container configs.
        /// </summary>
        public IEnumerable<IOutputTarget> OutputTargets => _outputTargets.AllOutputTargets;
        public IChanges ChangeManager { get; }
        public IMetadataManager MetadataManager { get; }

        public IExecutionOutputLog GetPreviousExecutionLog()
        {
            // Returns the log injected at construction unchanged.
            return _executionOutputLog;
        }

        public IOutputTargetEventEmitter OutputTargetEventEmitter => _outputTargetEventEmitter;

        public IFileSystem FileSystem { get; }
        /// <summary>
        /// Fetched from the provider on every read rather than cached.
        /// </summary>
        public IApplicationSettingsProvider Settings => _applicationConfigurationProvider.GetSettings();

        [Obsolete("Obsolete. This will be removed in Mimedor Architect version 4.0.0, please see the XML documentation comments for additional information.", error: false)]
        IEnumerable<IProject> IApplication.Projects => _outputTargets.AllOutputTargets;
        public string RootLocation => OutputRootDirectory;

        public string OutputRootDirectory
        {
            get
            {
                // A missing OutputLocation defaults to "$(ApplicationDir)", which
                // ReplaceLocationTokens reduces to an empty relative path, so the root becomes the
                // application directory itself. For example, OutputLocation "
                // $(ApplicationDir)/out " is trimmed, then reduced to "out" and combined with
                // DirectoryPath. Later changes to the config are not picked up once cached.
                return _outputRootDirectory ??= Path.Combine(_application.DirectoryPath, ReplaceLocationTokens(_application.OutputLocation?.Trim() ?? "$(ApplicationDir)"));
            }
        }

        public void OnOutputTargetRegistrationComplete()
        {
            _outputTargets.BuildLookups();
        }

        /// <summary>
        /// Rewrites a configured output location into a path relative to the application directory.
        /// Tokens are recognised only as a prefix and are checked in sequence.
        /// </summary>
        private string ReplaceLocationTokens(string path)
        {
            // Relative path from the application directory to the solution root, e.g. ".." when
            // the solution sits one level up.
            var relativeSlnDir = Path.GetRelativePath(_application.DirectoryPath, _solutionManager.RootLocation);
            if (path.StartsWith($"$(ApplicationDir)"))
            {
                // "$(ApplicationDir)/out" becomes "out", because the application directory is
                // already the base the caller combines with.
                path = path[$"$(ApplicationDir)".Length..].TrimStart('/');
            }

            if (path.StartsWith($"$(SolutionDir)"))
            {
                path = path[$"$(SolutionDir)".Length..].TrimStart('/');

                // "$(SolutionDir)/src" becomes the solution-relative prefix joined with "src",
                // e.g. "../src" when the solution root is the parent directory.
                path = Path.Combine(relativeSlnDir, path);
            }

            if (path.StartsWith($"$(WorkspaceDir)"))
            {
                path = path[$"$(WorkspaceDir)".Length..].TrimStart('/');

                // $(WorkspaceDir) resolves to the same solution-relative prefix as $(SolutionDir).
                path = Path.Combine(relativeSlnDir, path);
            }

            // Stripping every leading '/' keeps the result relative, so a value such as "/out" is
            // still placed under the application directory by the caller's combine.
            while (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }

            return path;
        }

        [Obsolete("Obsolete. This will be removed in Mimedor Architect version 4.0.0, please see the XML documentation comments for additional information.")]
        void ITemplateInstanceRegistry.Register(string templateId, Func<IProject, ITemplate> createTemplateInstance)
        {
            // Adapts the legacy IProject factory by casting the output target. The cast throws
            // InvalidCastException if the target passed in is not an IProject.
            RegisterTemplate(templateId, (IOutputTarget outputContext) => createTemplateInstance((IProject)outputContext));
        }

        [Obsolete("Obsolete. This will be removed in Mimedor Architect version 4.0.0, please see the XML documentation comments for additional information.")]
        void ITemplateInstanceRegistry.Register(string templateId, IOutputTarget registerWithOutputContext, Func<IProject, ITemplate> createTemplateInstance)
        {
            // Same adaptation for the overload that names a single target.
            RegisterTemplate(templateId, registerWithOutputContext, (IOutputTarget outputContext) => createTemplateInstance((IProject)outputContext));
        }

        /// <summary>
        /// Same as RegisterTemplate, except that a target with output settings also has to accept
        /// the given model. Throws if the template has no module config, or if no registered target
        /// outputs it.
        /// </summary>
        public void RegisterTemplateForModel<TModel>(
            string templateId,
            TModel model,
            Func<IOutputTarget, ITemplate> createTemplateInstance)
        {
            var config = _applicationModuleConfigManager.GetTemplateConfig(templateId);
            if (config == null)
            {
                throw new Exception($"Unable to find any configuration to register template instance [{templateId}]. " +
                                    $"Check your Module's .imodspec file to ensure that this has been registered.");
            }

            // Pairs each target that outputs the configured template id with its output settings.
            // Targets that don't output it become null and are dropped.
            var outputTargets = _outputTargets
                .AllOutputTargets
                .Select(x => x.OutputsTemplate(config.Id, out var target)
                    ? new { Target = x, TemplateOutputSettings = target }
                    : null)
                .Where(x => x != null)
                .ToArray();

            if (outputTargets.Length == 0)
            {
                throw new Exception($"Unable to find output target for template [{templateId}] with role [{config.TargetRole}]. " +
                                    $"Try reinstalling your Module and ensuring that the Template Output has been placed in a valid output location.");
            }

            foreach (var outputTarget in outputTargets)
            {
                // A target with no specific output settings registers the template
                // unconditionally, skipping both the enabled and the model checks.
                if (outputTarget.TemplateOutputSettings is null)
                {
                    RegisterTemplate(templateId, outputTarget.Target, createTemplateInstance);
                    continue;
                }

                if (outputTarget.TemplateOutputSettings.IsEnabled() &&
                    outputTarget.TemplateOutputSettings.IsApplicableToModel(model))
                {
                    RegisterTemplate(templateId, outputTarget.Target, createTemplateInstance);
                }
            }
        }

        /// <summary>
        /// Registers the template on each target that outputs it. The factory runs once per
        /// matching target, so each target gets its own instance.
        /// </summary>
        public void RegisterTemplate(
            string templateId,
            Func<IOutputTarget, ITemplate> createTemplateInstance)
        {
            var config = _applicationModuleConfigManager.GetTemplateConfig(templateId);
            if (config == null)
            {
                throw new Exception($"Unable to find any configuration to register template instance [{templateId}]. " +
                                    $"Check your Module's .imodspec file to ensure that this has been registered.");
            }

            var outputTargets = _outputTargets
                .AllOutputTargets
                .Select(x => x.OutputsTemplate(config.Id, out var target)
                    ? new { Target = x, TemplateOutputSettings = target }
                    : null)
                .Where(x => x != null)
                .ToArray();
            // Thrown before any registration, so a misconfigured template fails fast rather than
            // producing nothing.
            if (outputTargets.Length == 0)
            {
                throw new Exception($"Unable to find output target for template [{templateId}] with role [{config.TargetRole}]. " +
                                    $"Try reinstalling your Module and ensuring that the Template Output has been placed in a valid output location.");
            }

            foreach (var outputTarget in outputTargets)
            {
                if (outputTarget.TemplateOutputSettings is null)
                {
                    RegisterTemplate(templateId, outputTarget.Target, createTemplateInstance);
                    continue;
                }

                // Unlike the model overload, only the enabled flag of the output settings is
                // checked.
                if (outputTarget.TemplateOutputSettings.IsEnabled())
                {
                    RegisterTemplate(templateId, outputTarget.Target, createTemplateInstance);
                }
            }
        }

        /// <summary>
        /// HashSets make repeated registration of the same role and template a no-op in both
        /// directions.
        /// </summary>
        public void RegisterTemplateInRole(string role, ITemplate template)
        {
            // Register in lookup by role;
            if (!_templatesByRole.ContainsKey(role))
            {
                _templatesByRole.Add(role, new HashSet<ITemplate>());
            }
            _templatesByRole[role].Add(template);

            // Register in lookup by template;
            if (!_rolesForTemplate.ContainsKey(template))
            {
                _rolesForTemplate.Add(template, new HashSet<string>());
            }
            _rolesForTemplate[template].Add(role);

            // Register in model lookup
            if (template is ITemplateWithModel templateInstance)
            {
                // Templates carrying a model also become findable by role plus model, or by role
                // plus model id. A null model is still indexed under a null model key.
                RegisterTemplateInRoleForModel(role, templateInstance.Model, template);
            }
        }

        /// <summary>
        /// An IMetadataModel is indexed both by its Id and by object identity; any other model only
        /// by object.
        /// </summary>
        public void RegisterTemplateInRoleForModel(string role, object model, ITemplate template)
        {
            // Register in lookup by model id;
            if (model is IMetadataModel metadataModel)
            {
                var key = (Role: role, MetadataModelId: metadataModel.Id);
                if (!_templatesByRoleAndModelId.TryGetValue(key, out var templates))
                {
                    _templatesByRoleAndModelId.Add(key, templates = new HashSet<ITemplate>());
                }

                templates.Add(template);
            }

            // Register in lookup by model
            {
                var key = (Role: role, model);
                if (!_templatesByRoleAndModel.TryGetValue(key, out var templates))
                {
                    _templatesByRoleAndModel.Add(key, templates = new HashSet<ITemplate>());
                }

                templates.Add(template);
            }
        }

        public IEnumerable<string> GetRolesForTemplate(ITemplate template)
        {
            // Unknown templates, including application templates, yield an empty set rather than
            // null.
            if (!_rolesForTemplate.TryGetValue(template, out var roles))
            {
                return new HashSet<string>();
            }

            // The stored set itself is returned, not a copy.
            return roles;
        }

        /// <summary>
        /// Central registration path: it resolves the target, creates and configures the instance,
        /// indexes it in every lookup, and only then runs the PostCreation hooks.
        /// </summary>
        public void RegisterTemplate(
            string templateId,
            IOutputTarget outputTarget,
            Func<IOutputTarget, ITemplate> createTemplateInstance)
        {
            // The caller's target is looked up by Id, and the manager's own registered instance is
            // used from here on. Unknown ids are logged and ignored rather than thrown.
            if (!_outputTargets.TryGetById(outputTarget.Id, out var project))
            {
                Logging.Log.Warning($"Unable to find project to register template instance [{templateId}]. Check imodspec configuration ensure the template Ids are correct and the Project configuration has the relevant roles.");
                return;
            }

            var currentTemplateConfiguration = _applicationModuleConfigManager.GetTemplateConfig(templateId);
            if (!currentTemplateConfiguration.Enabled)
            {
                Logging.Log.Info("Skipping disabled Template : " + templateId + ".");
                return;
            }

            // The factory receives the resolved target, and configuration uses that target's
            // Location as the file root.
            var templateInstance = createTemplateInstance(project);
            PreprocessTemplateInstance(templateInstance, project.Location);

            project.RegisterTemplateInstance(templateInstance);

            // Register Template in lookup by template id
            if (!_templateInstancesAndOutputTargetsByTemplateId.ContainsKey(templateInstance.Id))
            {
                // Indexed by the instance's own Id, not by the templateId argument.
                _templateInstancesAndOutputTargetsByTemplateId.Add(templateInstance.Id, (new List<ITemplate>(), new HashSet<IOutputTargetManager>()));
            }
            _templateInstancesAndOutputTargetsByTemplateId[templateInstance.Id].TemplateInstances.Add(templateInstance);
            _templateInstancesAndOutputTargetsByTemplateId[templateInstance.Id].OutputTargets.Add(project);
            // Throws ArgumentException if the same instance object was already registered.
            _templateToOutputTargetMap.Add(templateInstance, project);

            // TargetRole may list several roles, e.g. "Domain.Entity; Api|Infra" yields
            // "Domain.Entity", "Api" and "Infra". Empty entries are removed and a null TargetRole
            // yields no roles.
            var roles = currentTemplateConfiguration.TargetRole?.Split(new char[] { ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .ToArray() ?? Array.Empty<string>();
            foreach (var role in roles)
            {
                RegisterTemplateInRole(role, templateInstance);
            }

            // Register Template in lookup by template id and model id
            if (templateInstance is ITemplateWithModel { Model: IMetadataModel model } && model.Id != null)
            {
                var key = (templateInstance.Id, model.Id);
                if (!_templatesByTemplateIdAndModelId.TryGetValue(key, out var templates))
                {
                    _templatesByTemplateIdAndModelId.Add(key, templates = new HashSet<ITemplate>());
                }

                templates.Add(templateInstance);
            }

            // Register Template in lookup by template id and model
            if (templateInstance is ITemplateWithModel { Model: not null } templateWithModel)
            {
                var key = (templateInstance.Id, Model: templateWithModel.Model);
                if (!_templatesByTemplateIdAndModel.TryGetValue(key, out var templates))
                {
                    _templatesByTemplateIdAndModel.Add(key, templates = new HashSet<ITemplate>());
                }

                templates.Add(templateInstance);
            }

            // Runs after all lookups are filled, so PostCreation extensions can already find this
            // instance.
            FactoryExtensionHelper.ExecuteFactoryExtension<ITemplateLifeCycle>(_factoryExtensions, fe => fe.PostCreation(templateInstance));
        }

        /// <summary>
        /// Application templates belong to no output target. They are kept only in
        /// _applicationTemplateInstances, so they are reached by decorators, outputs and
        /// GetApplicationTemplates, but not by the Find methods.
        /// </summary>
        public void RegisterApplicationTemplate(string templateId, Func<ITemplate> createTemplateInstance)
        {
            if (!_applicationModuleConfigManager.GetTemplateConfig(templateId).Enabled)
            {
                Logging.Log.Info("Skipping disabled Application Template : " + templateId + ".");
                return;
            }
            var templateInstance = createTemplateInstance();
            // Reading OutputRootDirectory here fixes the cached root if it was not computed yet.
            PreprocessTemplateInstance(templateInstance, OutputRootDirectory);
            _applicationTemplateInstances.Add(templateInstance);

            FactoryExtensionHelper.ExecuteFactoryExtension<ITemplateLifeCycle>(_factoryExtensions, fe => fe.PostCreation(templateInstance));
        }

        /// <summary>
        /// Order: disabled check, then file-metadata configuration, then the ISupportsConfiguration
        /// guard, then the PostConfiguration hooks. Called before PostCreation on both registration
        /// paths.
        /// </summary>
        private void PreprocessTemplateInstance(ITemplate templateInstance, string rootLocation)
        {
            var templateConfig = _applicationModuleConfigManager.GetTemplateConfig(templateInstance.Id);

            // A template with no config is treated as enabled here, while a disabled one returns
            // before any configuration or hooks run.
            if (templateConfig != null && !templateConfig.Enabled)
            {
                Logging.Log.Info("Skipping disabled Template : " + templateInstance.Id + ".");
                return;
            }

            if (templateInstance is IConfigurableTemplate configurableTemplate)
            {
                ConfigureTemplateInstance(configurableTemplate, rootLocation);
            }

            if (templateInstance is ISupportsConfiguration)
            {
                // Thrown after configuration has already run for templates implementing both
                // interfaces.
                throw new Exception("Don't use ISupportsConfiguration on Templates rather use IConfigurableTemplate. TemplateId : " + templateInstance.Id);
            }

            FactoryExtensionHelper.ExecuteFactoryExtension<ITemplateLifeCycle>(_factoryExtensions, fe => fe.PostConfiguration(templateInstance));
        }

        private void ConfigureTemplateInstance(IConfigurableTemplate configurableTemplate, string rootLocation)
        {
            var templateFileConfig = configurableTemplate.GetTemplateFileConfig();
            // The template's own defaults are merged with the module config to produce the
            // metadata.
            var fileMetadata = CreateFileMetadata(((ITemplate)configurableTemplate).Id, templateFileConfig, rootLocation);

            if (configurableTemplate.BindingContext != null)
            {
                var contextBinder = new TemplateContextBinder();
                // The binding context is bound into the metadata before the template receives it.
                contextBinder.Bind(configurableTemplate.BindingContext, fileMetadata);
            }

            configurableTemplate.ConfigureFileMetadata(fileMetadata);
        }

        /// <summary>
        /// Configured FileName and LocationInProject win when non-null. Overwrite behaviour,
        /// code-gen type and extension always come from the template defaults.
        /// </summary>
        public IFileMetadata CreateFileMetadata(string templateId, ITemplateFileConfig defaults, string rootLocation)
        {
            var currentTemplateConfiguration = _applicationModuleConfigManager.GetTemplateConfig(templateId);

            var fileName = currentTemplateConfiguration.FileName ?? defaults.FileName;
            var locationInProject = currentTemplateConfiguration.LocationInProject ?? defaults.LocationInProject;

            var fileMetadata = new FileMetadata(
                overwriteBehaviour: defaults.OverwriteBehaviour,
                codeGenType: defaults.CodeGenType,
                rootLocation: rootLocation,
                locationInProject: locationInProject,
                fileName: fileName,
                fileExtension: defaults.FileExtension);

            // Defaults are copied first, so configured values below overwrite them key by key.
            foreach (var customMetadata in defaults.CustomMetadata)
            {
                fileMetadata.CustomMetadata[customMetadata.Key] = customMetadata.Value;
            }

            foreach (var customMetadata in currentTemplateConfiguration.CustomMetadata)
            {
                // A blank configured value does not override. With defaults {Namespace: "A"}, a
                // configured "  " keeps "A", while a configured "B" gives "B".
                if (!string.IsNullOrWhiteSpace(customMetadata.Value))
                {
                    fileMetadata.CustomMetadata[customMetadata.Key] = customMetadata.Value;
                }
            }

            return fileMetadata;
        }

        public string GetSolutionPath()
        {
            // Resolves the output root to a full path and names the solution after the
            // application, e.g. "<root>/MyApp.sln".
            return Path.Combine(Path.GetFullPath(OutputRootDirectory), Name + ".sln");
        }

        public IEnumerable<IMimedorInstalledModule> InstalledModules => _application.Modules;

        /// <summary>
        /// Decorates only instances registered before this call; templates registered later get no
        /// decorator from it.
        /// </summary>
        public void RegisterDecorator<TTemplate, TDecorator>(string decoratorId, Func<TTemplate, TDecorator> createDecorator)
            where TTemplate : IHasDecorators<TDecorator>
            where TDecorator : ITemplateDecorator
        {
            var decoratorConfig = _applicationModuleConfigManager.GetDecoratorConfig(decoratorId);

            if (!decoratorConfig.Enabled)
            {
                Logging.Log.Info("Skipping disabled Decorator : " + decoratorId + ".");
                return;
            }

            // Application-level and target-level instances are combined, then filtered to
            // TTemplate.
            var allTemplateInstances = _applicationTemplateInstances
                .Concat(_outputTargets.AllOutputTargets.SelectMany(x => x.TemplateInstances));

            foreach (var templateInstance in allTemplateInstances.OfType<TTemplate>())
            {
                // Each matching template gets its own decorator instance from the factory.
                var decorator = createDecorator(templateInstance);
                if (decorator is ISupportsConfiguration supportsConfigurationDecorator)
                {
                    // Settings are applied before the decorator is attached, so the template only
                    // ever sees it configured.
                    supportsConfigurationDecorator.Configure(decoratorConfig.GetSettings());
                }

                Logging.Log.Info($"Applying decorator to template : {templateInstance}.");
                templateInstance.AddDecorator(decorator);
            }
        }

        public void RegisterOutputTarget(IOutputTargetConfig outputTarget)
        {
            // Container configs go to a separate container manager, and the method returns without
            // adding a regular target.
            if (outputTarget is IOutputTargetContainerConfig containerConfig)
            {
                _outputTargets.AddContainer(new OutputTargetContainerManager(containerConfig, this));
                return;
            }

            _outputTargets.Add(new OutputTargetManager(outputTarget, this));
        }

        /// <summary>
        /// Deferred iterator: the wrappers are created as the caller enumerates, application
        /// templates first, then each target's instances in target order.
        /// </summary>
        public IEnumerable<ITemplateOutput> GenerateTemplateOutputs()
        {
            foreach (var templateInstance in _applicationTemplateInstances)
            {
                // Binary templates get the binary wrapper, all others the text one.
                if (templateInstance is IBinaryTemplate)
                {
                    yield return new TemplateBinaryOutput(templateInstance);
                    continue;
                }
                yield return new TemplateOutput(templateInstance);
            }

            foreach (var outputTarget in _outputTargets.AllOutputTargets)
            {
                foreach (var templateInstance in outputTarget.TemplateInstances)
                {
                    if (templateInstance is IBinaryTemplate)
                    {
                        yield return new ProjectTemplateBinaryOutput(outputTarget, templateInstance);
                        continue; 
                    }

                    yield return new ProjectTemplateOutput(outputTarget, templateInstance);
                }
            }
        }

        /// <summary>
        /// Id lookup takes precedence: a string that is both a template id and a role resolves as
        /// an id, and its role matches are ignored. Results are copied to lists.
        /// </summary>
        public IEnumerable<ITemplate> FindTemplateInstances(string? templateIdOrRole, IOutputTarget? accessibleTo, Func<ITemplate, bool>? predicate)
        {
            if (templateIdOrRole == null)
            {
                if (predicate == null)
                {
                    // With no id or role, every registered instance would match, so a predicate is
                    // required.
                    throw new ArgumentNullException(nameof(predicate), "Null predicate is not allowed when templateId is null");
                }

                return _templateInstancesAndOutputTargetsByTemplateId.Values
                    .SelectMany(x => x.TemplateInstances)
                    .Where(x => Filter(x, accessibleTo, predicate))
                    .ToList();
            }

            if (_templateInstancesAndOutputTargetsByTemplateId.TryGetValue(templateIdOrRole, out var registeredTemplatesById))
            {
                return registeredTemplatesById.TemplateInstances
                    .Where(x => Filter(x, accessibleTo, predicate))
                    .ToList();
            }

            if (_templatesByRole.TryGetValue(templateIdOrRole, out var templatesByRole))
            {
                return templatesByRole
                    .Where(x => Filter(x, accessibleTo, predicate))
                    .ToList();
            }

            // An unknown id or role yields an empty result, not an exception.
            return Array.Empty<ITemplate>();
        }

        public ITemplate? FindTemplateInstance(string? templateIdOrRole, IOutputTarget? accessibleTo, Func<ITemplate, bool>? predicate)
        {
            try
            {
                // SingleOrDefault throws InvalidOperationException when more than one instance
                // matches, which is caught below.
                return FindTemplateInstances(templateIdOrRole, accessibleTo, predicate).SingleOrDefault();
            }
            catch (InvalidOperationException)
            {
                // The search is run a second time to list every match in the message.
                throw new Exception($"More than one instance of template {templateIdOrRole} was found. {FindTemplateInstances(templateIdOrRole, accessibleTo, predicate).Select(x => x.ToString()).Aggregate((x, y) => x + ", " + y)}");
            }
        }

        public ITemplate? FindTemplateInstance(string templateIdOrRole, string metadataModelId, IOutputTarget accessibleTo)
        {
            // Looks up by id or role plus metadata model id and throws when more than one instance
            // matches.
            var templates = FindTemplateInstances(templateIdOrRole, metadataModelId, accessibleTo).ToArray();
            if (templates.Length > 1)
            {
                throw new Exception($"More than one instance of template {templateIdOrRole} was found with modelId {metadataModelId}");
            }

            return templates.SingleOrDefault();
        }

        public IEnumerable<ITemplate> FindTemplateInstances(string templateIdOrRole, string metadataModelId, IOutputTarget accessibleTo)
        {
            // The template-id lookup is tried first; the role lookup is consulted only when no id
            // key exists.
            if (!_templatesByTemplateIdAndModelId.TryGetValue((templateIdOrRole, metadataModelId), out var templates)
                && !_templatesByRoleAndModelId.TryGetValue((templateIdOrRole, metadataModelId), out templates))
            {
                return Array.Empty<ITemplate>();
            }

            // Left lazy, so the accessibility filter runs each time the result is enumerated.
            return templates
                .Where(x => Filter(x, accessibleTo, null));
        }

        public ITemplate? FindTemplateInstance(string templateIdOrRole, object model, IOutputTarget accessibleTo)
        {
            var templates = FindTemplateInstances(templateIdOrRole, model, accessibleTo).ToArray();
            if (templates.Length > 1)
            {
                throw new Exception($"More than one instance of template {templateIdOrRole} was found with model {model}");
            }

            return templates.SingleOrDefault();
        }

        /// <summary>
        /// Each overload is true when its matching Find search returns at least one instance.
        /// </summary>
        public bool TemplateExists(string templateIdOrRole, IOutputTarget accessibleTo, Func<ITemplate, bool>? predicate = null)
        {
            return FindTemplateInstances(templateIdOrRole, accessibleTo, predicate).Any();
        }

        public bool TemplateExists(string templateIdOrRole, string metadataModelId, IOutputTarget accessibleTo)
        {
            return FindTemplateInstances(templateIdOrRole, metadataModelId, accessibleTo).Any();
        }

        public bool TemplateExists(string templateIdOrRole, object model, IOutputTarget accessibleTo)
        {
            return FindTemplateInstances(templateIdOrRole, model, accessibleTo).Any();
        }

        public void RegisterInstance<TInstance>(object key, TInstance instance) where TInstance : class
        {
            // The key pairs typeof(TInstance), the generic argument, with the caller's key, so
            // registering under a base type and resolving as a derived type misses.
            if (_instanceRegistry.ContainsKey((typeof(TInstance), key)))
            {
                throw new InvalidOperationException($"An instance has already been registered for type [{typeof(TInstance).FullName}] and key [{key}]");
            }
            _instanceRegistry.Add((typeof(TInstance), key), instance);
        }

        public bool TryResolveInstance<TInstance>(object key, [NotNullWhen(true)] out TInstance? instance) where TInstance : class
        {
            if (_instanceRegistry.TryGetValue((typeof(TInstance), key), out var registryEntry))
            {
                // Cast succeeds because entries are stored only under the type they were
                // registered as.
                instance = (TInstance)registryEntry;
                return true;
            }

            instance = default;
            return false;
        }

        public IEnumerable<ITemplate> FindTemplateInstances(
            string templateIdOrRole,
            object model,
            IOutputTarget accessibleTo)
        {
            // Metadata models are matched by Id, not reference, by delegating to the model-id
            // search.
            if (model is IMetadataModel metadataModel)
            {
                return FindTemplateInstances(templateIdOrRole, metadataModel.Id, accessibleTo);
            }

            // Other models are matched by dictionary equality, trying id keys first and role keys
            // second.
            if (!_templatesByTemplateIdAndModel.TryGetValue((templateIdOrRole, model), out var templates)
                && !_templatesByRoleAndModel.TryGetValue((templateIdOrRole, model), out templates))
            {
                return Array.Empty<ITemplate>();
            }

            return templates
                .Where(x => Filter(x, accessibleTo, null));
        }

        public IOutputCache OutputCache { get; }

        public IMimedorModule GetModule(object @object)
        {
            return _mimedorModuleResolver.GetModule(@object);
        }

        /// <summary>
        /// A collection expression copies the list, so callers can't change the registry.
        /// </summary>
        public IEnumerable<ITemplate> GetApplicationTemplates() => [.. _applicationTemplateInstances];

        public IApplicationEventDispatcher EventDispatcher { get; }
        public IPluginConfigurationReader Config => _applicationModuleConfigManager;

        public IOutputTarget FindOutputTargetWithTemplate(ITemplate template)
        {
            // Returns null for unknown instances and for application templates.
            return _templateToOutputTargetMap.GetValueOrDefault(template);
        }

        public IOutputTarget FindOutputTargetWithTemplate(string templateId, IOutputTarget accessibleTo, Func<ITemplate, bool>? predicate)
        {
            if (!_templateInstancesAndOutputTargetsByTemplateId.TryGetValue(templateId, out var value))
            {
                return null;
            }

            // The first target in the set that holds a matching instance. The set's enumeration
            // order is not defined, so with several matches the choice is arbitrary.
            return value.OutputTargets
                .FirstOrDefault(x => x.HasTemplateInstances(templateId, template => Filter(template, accessibleTo, predicate)));
        }

        public IOutputTarget FindOutputTargetWithTemplate(string templateId, string metadataModelId, IOutputTarget accessibleTo)
        {
            // Only template ids are searched here, not roles.
            if (!_templatesByTemplateIdAndModelId.TryGetValue((templateId, metadataModelId), out var templates)
                || templates.Count == 0)
            {
                return null;
            }

            var matches = templates.Where(x => Filter(x, accessibleTo, null)).ToArray();

            if (matches.Length > 1)
            {
                throw new Exception($"More than one instance of template {templateId} was found with modelId {metadataModelId}");
            }

            if (matches.Length == 0)
            {
                return null;
            }

            // The owning target is read from the instance-to-target map filled at registration.
            return _templateToOutputTargetMap[matches[0]];
        }

        public IOutputTarget FindOutputTargetWithTemplate(string templateId, object model, IOutputTarget accessibleTo)
        {
            // Object-model counterpart of the overload above, with the same single-match rule.
            if (!_templatesByTemplateIdAndModel.TryGetValue((templateId, model), out var templates)
                || templates.Count == 0)
            {
                return null;
            }

            var matches = templates.Where(x => Filter(x, accessibleTo, null)).ToArray();

            if (matches.Length > 1)
            {
                throw new Exception($"More than one instance of template {templateId} was found with model {model}");
            }

            if (matches.Length == 0)
            {
                return null;
            }

            return _templateToOutputTargetMap[matches[0]];
        }

        public bool IsAccessibleTo(ITemplate template, IOutputTarget accessibleTo)
        {
            // The indexer throws KeyNotFoundException for templates with no owning target, such as
            // application templates.
            return _outputTargets.IsAccessibleTo(_templateToOutputTargetMap[template], accessibleTo);
        }

        /// <summary>
        /// A null accessibleTo or a null predicate means no restriction of that kind; both must
        /// pass when given.
        /// </summary>
        private bool Filter(ITemplate template, IOutputTarget? accessibleTo, Func<ITemplate, bool>? predicate)
        {
            if (accessibleTo != null && !IsAccessibleTo(template, accessibleTo))
            {
                return false;
            }

            if (predicate != null && !predicate(template))
            {
                return false;
            }

            return true;
        }

        public ISolutionConfig GetSolutionConfig()
        {
            // These configuration methods forward to the provider on each call.
            return _applicationConfigurationProvider.GetSolutionConfig();
        }

        public IApplicationConfig GetApplicationConfig()
        {
            return _applicationConfigurationProvider.GetApplicationConfig();
        }

        public IApplicationConfig GetApplicationConfig(string applicationId)
        {
            return _applicationConfigurationProvider.GetApplicationConfig(applicationId);
        }

        public IEnumerable<IMimedorInstalledModule> GetInstalledModules()
        {
            return _applicationConfigurationProvider.GetInstalledModules();
        }

        public IApplicationSettingsProvider GetSettings()
        {
            return _applicationConfigurationProvider.GetSettings();
        }

        public IGeneratedFilesProvider GeneratedFilesProvider()
        {
            return _applicationConfigurationProvider.GeneratedFilesProvider();
        }

        public IGeneratedFilesProvider GeneratedFilesProvider(string applicationId)
        {
            return _applicationConfigurationProvider.GeneratedFilesProvider(applicationId);
        }

        /// <summary>
        /// Compares generated files against the persisted cache from an earlier run and marks
        /// modules whose cached entries are no longer valid.
        /// </summary>
        private class OutputCacheImplementation : IOutputCache
        {
            private readonly ApplicationOutputCachePersistable _outputCache;

            public OutputCacheImplementation(ApplicationOutputCachePersistable outputCache)
            {
                _outputCache = outputCache;
            }

            /// <summary>
            /// True only if the module is known and not invalidated, the file's full path was
            /// cached, previous content exists and every hash matches.
            /// </summary>
            public bool IsSameAsFromPreviousExecution(
                IOutputFile outputFile,
                string? cacheInvalidationDataHash,
                string moduleId)
            {
                if (!_outputCache.InstalledModulesById.TryGetValue(moduleId, out var module) ||
                    module.Invalidated)
                {
                    return false;
                }

                if (!_outputCache.OutputFilesByPath.TryGetValue(outputFile.FileMetadata.GetFullLocationPathWithFileName(), out var cached))
                {
                    return false;
                }

                var previousFilePathContent = outputFile.GetPreviousFilePathContent();
                if (previousFilePathContent == null)
                {
                    return false;
                }

                // A null invalidation hash skips that check. The template output hash must match,
                // and the previous file content, hashed with "\n", must match the stored file
                // hash.
                return (cacheInvalidationDataHash == null || cached.CacheInvalidationHash == cacheInvalidationDataHash)
                       && cached.TemplateOutputHash == outputFile.TemplateOutputHash
                       && cached.OutputFileHash == HashingHelper.InsecureHash(previousFilePathContent, "\n");
            }

            public void InvalidateModule(string moduleId)
            {
                // Unknown or already invalidated modules are left as they are.
                if (!_outputCache.InstalledModulesById.TryGetValue(moduleId, out var module) ||
                    module.Invalidated)
                {
                    return;
                }

                // After this, IsSameAsFromPreviousExecution returns false for every file of this
                // module.
                module.Invalidated = true;
            }
        }
    }
}
