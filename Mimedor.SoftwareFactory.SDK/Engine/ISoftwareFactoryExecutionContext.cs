using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Mimedor.Configuration;
using Mimedor.Templates;

namespace Mimedor.Engine;

/// <summary>
/// What templates reach of the run: the registered template instances and output targets, shared
/// instances, the output cache and the modules that supplied each plug-in.
/// </summary>
public interface ISoftwareFactoryExecutionContext : IApplicationConfigurationProvider
{
    IEnumerable<IOutputTarget> OutputTargets { get; }
    IOutputCache OutputCache { get; }
    /// <summary>
    /// The module whose assembly defines the object's type.
    /// </summary>
    IMimedorModule GetModule(object @object);
    IEnumerable<ITemplate> GetApplicationTemplates();
    IEnumerable<string> GetRolesForTemplate(ITemplate template);

    /// <summary>
    /// Finds by template id, else by role; with a null id or role every template is searched and a
    /// predicate is required. A null accessibleTo or predicate is not checked.
    /// </summary>
    IEnumerable<ITemplate> FindTemplateInstances(string templateIdOrRole, IOutputTarget accessibleTo, Func<ITemplate, bool> predicate);
    IEnumerable<ITemplate> FindTemplateInstances(string templateIdOrRole, string metadataModelId, IOutputTarget accessibleTo);
    IEnumerable<ITemplate> FindTemplateInstances(string templateIdOrRole, object model, IOutputTarget accessibleTo);
    /// <summary>
    /// Throws when more than one instance matches.
    /// </summary>
    ITemplate FindTemplateInstance(string templateIdOrRole, IOutputTarget accessibleTo, Func<ITemplate, bool> predicate);
    ITemplate FindTemplateInstance(string templateIdOrRole, string metadataModelId, IOutputTarget accessibleTo);
    ITemplate FindTemplateInstance(string templateIdOrRole, object model, IOutputTarget accessibleTo);
    bool TemplateExists(string templateIdOrRole, IOutputTarget accessibleTo, Func<ITemplate, bool> predicate = null);
    bool TemplateExists(string templateIdOrRole, string metadataModelId, IOutputTarget accessibleTo);
    bool TemplateExists(string templateIdOrRole, object model, IOutputTarget accessibleTo);
    IOutputTarget FindOutputTargetWithTemplate(ITemplate template);
    IOutputTarget FindOutputTargetWithTemplate(string templateId, IOutputTarget accessibleTo, Func<ITemplate, bool> predicate);
    IOutputTarget FindOutputTargetWithTemplate(string templateId, string metadataModelId, IOutputTarget accessibleTo);
    IOutputTarget FindOutputTargetWithTemplate(string templateId, object model, IOutputTarget accessibleTo);
    bool IsAccessibleTo(ITemplate template, IOutputTarget accessibleTo);

    /// <summary>
    /// Shares an instance under its type and a key; each pair can be registered once.
    /// </summary>
    void RegisterInstance<TInstance>(object key, TInstance instance) where TInstance : class;
    bool TryResolveInstance<TInstance>(object key, [NotNullWhen(true)] out TInstance instance) where TInstance : class;
}
