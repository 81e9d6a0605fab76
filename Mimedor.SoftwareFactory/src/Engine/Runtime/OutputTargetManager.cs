/*
 * Wraps one output target's configuration for the running application. It keeps lookups of its
 * configured roles and templates by id, and a registry of the template instances created for it.
 * It sends events through the application's shared emitter and finds its place in the output tree
 * through Parent links. Equality and hashing use only the Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimedor.Configuration;
using Mimedor.Engine;
using Mimedor.BralaVo.CrossPlatform.IO;
using Mimedor.Metadata.Models;
using Mimedor.Templates;
using System.Diagnostics.CodeAnalysis;

namespace Mimedor.SoftwareFactory.Engine.Runtime
{
    public class OutputTargetManager : IOutputTargetManager
    {
        /// <summary>
        /// Built once in the constructor; ToDictionary throws if two configured roles, or two
        /// templates, share an id.
        /// </summary>
        private readonly IReadOnlyDictionary<string, IOutputTargetRole> _configRolesById;
        private readonly IReadOnlyDictionary<string, IOutputTargetTemplate> _configTemplatesById;

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Keyed by template id, with each list holding every instance registered under that id.
        /// </summary>
        private readonly Dictionary<string, IList<ITemplate>> _templateRegistry = new();

        public OutputTargetManager(IOutputTargetConfig config, IApplicationManager application)
        {
            Application = application;
            Config = config;
            // Falls back to an empty dictionary so callers never get a null Metadata.
            Metadata = Config.Metadata ?? new Dictionary<string, object>();
            _configRolesById = Config.Roles.ToDictionary(x => x.Id);
            _configTemplatesById = Config.Templates.ToDictionary(x => x.Id);
        }

        public IApplicationManager Application { get; }
        public ISoftwareFactoryExecutionContext ExecutionContext => Application;

        public void On<TEventData>(Action<IOutputTargetEvent<TEventData>> handler)
        {
            Application.OutputTargetEventEmitter.On(this, handler);
        }

        public void Emit<TEventData>(TEventData eventData) where TEventData : class
        {
            Application.OutputTargetEventEmitter.Emit(this, eventData);
        }

        public IDictionary<string, object> Metadata { get; }
        /// <summary>
        /// Joins the relative locations along the path from the root. For example, root "src" with
        /// child "Api" under output root "/out" gives "/out/src/Api".
        /// </summary>
        public string Location => Path.Combine(Application.OutputRootDirectory, Path.Combine(GetTargetPath().Select(x => x.RelativeLocation).ToArray()));
        public string RelativeLocation => Config.RelativeLocation;

        public string Name => Config.Name;

        public string Type => Config.Type;

        /// <summary>
        /// Resolved on every access by matching ParentId against the application's output targets;
        /// gives null at the root, and SingleOrDefault throws if two targets share that id.
        /// </summary>
        public IOutputTarget Parent => ((ISoftwareFactoryExecutionContext)Application).OutputTargets.SingleOrDefault(x => x.Id == Config.ParentId);

        public string Id => Config.Id;

        public IEnumerable<IStereotype> Stereotypes => Config.Stereotypes;

        public string ApplicationName => Application.Name;

        IApplication IOutputTarget.Application => Application;

        IEnumerable<ITemplate> IOutputTarget.TemplateInstances => _templateRegistry.Values.SelectMany(x => x);

        public IOutputTargetConfig Config { get; }

        /// <summary>
        /// Inserting at the front while walking up the Parent links puts the root first and this
        /// target last.
        /// </summary>
        public IList<IOutputTarget> GetTargetPath()
        {
            var result = new List<IOutputTarget>();
            var current = (IOutputTarget)this;
            while (current != null)
            {
                result.Insert(0, current);
                current = current.Parent;
            }

            return result;
        }
        /// <summary>
        /// Creates the list for a new template id on first use, then appends, so repeated instances
        /// of one template accumulate.
        /// </summary>
        public void RegisterTemplateInstance(ITemplate templateInstance)
        {
            if (!_templateRegistry.ContainsKey(templateInstance.Id))
            {
                _templateRegistry.Add(templateInstance.Id, new List<ITemplate>());
            }
            _templateRegistry[templateInstance.Id].Add(templateInstance);
        }

        public bool HasRole(string role) => _configRolesById.ContainsKey(role);

        public bool OutputsTemplate(string templateId) => _configTemplatesById.ContainsKey(templateId);

        public bool OutputsTemplate(string templateId, [MaybeNullWhen(false)] out IOutputTargetTemplate targetTemplate) => _configTemplatesById.TryGetValue(templateId, out targetTemplate);

        public IEnumerable<string> GetSupportedFrameworks() => Config.SupportedFrameworks ?? [];

        /// <summary>
        /// Throws KeyNotFoundException for an unknown role; use HasRole first.
        /// </summary>
        public IOutputTargetRole GetRole(string role) => _configRolesById[role];

        /// <summary>
        /// Succeeds only if this target outputs the template and the template config gives an
        /// element id.
        /// </summary>
        public bool TryGetTemplateOutputId(string templateId, [MaybeNullWhen(false)] out string id)
        {
            if (_configTemplatesById.TryGetValue(templateId, out var configTemplate) && configTemplate.TryGetElementId(out var elementId))
            {
                id = elementId;
                return true;
            }

            id = null;
            return false;
        }

        public bool HasTemplateInstances(string templateId) => _templateRegistry.ContainsKey(templateId);

        /// <summary>
        /// A registered id always has a list with at least one instance, so this only tests the
        /// predicate against existing instances.
        /// </summary>
        public bool HasTemplateInstances(string templateId, Func<ITemplate, bool> predicate) => _templateRegistry.ContainsKey(templateId) && _templateRegistry[templateId].Any(predicate);

        /// <summary>
        /// Two managers with the same Id are equal even when they are different instances.
        /// </summary>
        public bool Equals(IOutputTargetManager other)
        {
            return other is not null && Id == other.Id;
        }

        public bool Equals(IOutputTarget other)
        {
            if (other is null)
            {
                return false;
            }
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            if (obj is not IOutputTargetManager other)
            {
                return false;
            }
            return Equals(other);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
