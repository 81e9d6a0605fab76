using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Mimedor.Templates;

namespace Mimedor.Engine;

/// <summary>
/// A place generated files go, such as a project or folder, configured by an output target
/// registration. Output targets form a tree through Parent.
/// </summary>
public interface IOutputTarget
{
    string Id { get; }
    string Name { get; }
    string Type { get; }
    /// <summary>
    /// The absolute folder, the application's output root joined with every relative location
    /// from the root target down to this one.
    /// </summary>
    string Location { get; }
    string RelativeLocation { get; }
    IOutputTarget Parent { get; }
    IDictionary<string, object> Metadata { get; }
    IApplication Application { get; }
    ISoftwareFactoryExecutionContext ExecutionContext { get; }
    IEnumerable<ITemplate> TemplateInstances { get; }

    /// <summary>
    /// The targets from the root down to and including this one.
    /// </summary>
    IList<IOutputTarget> GetTargetPath();
    bool HasRole(string role);
    bool OutputsTemplate(string templateId);
    bool OutputsTemplate(string templateId, [MaybeNullWhen(false)] out IOutputTargetTemplate targetTemplate);
    IEnumerable<string> GetSupportedFrameworks();
    bool TryGetTemplateOutputId(string templateId, [MaybeNullWhen(false)] out string id);
    bool HasTemplateInstances(string templateId);
    bool HasTemplateInstances(string templateId, Func<ITemplate, bool> predicate);

    /// <summary>
    /// Handles events of TEventData emitted by output targets in the same container, or in
    /// containers that reference it.
    /// </summary>
    void On<TEventData>(Action<IOutputTargetEvent<TEventData>> handler);
    void Emit<TEventData>(TEventData eventData) where TEventData : class;
}
