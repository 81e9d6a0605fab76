using System;
using Mimedor.Engine;
using Mimedor.Templates;

namespace Mimedor.Registrations;

public interface ITemplateInstanceRegistry
{
    [Obsolete("Obsolete. This will be removed in Mimedor Architect version 4.0.0, please see the XML documentation comments for additional information.")]
    void Register(string templateId, Func<IProject, ITemplate> createTemplateInstance);
    [Obsolete("Obsolete. This will be removed in Mimedor Architect version 4.0.0, please see the XML documentation comments for additional information.")]
    void Register(string templateId, IOutputTarget registerWithOutputContext, Func<IProject, ITemplate> createTemplateInstance);
    /// <summary>
    /// Creates one instance per output target that outputs the template.
    /// </summary>
    void RegisterTemplate(string templateId, Func<IOutputTarget, ITemplate> createTemplateInstance);
    void RegisterTemplate(string templateId, IOutputTarget outputTarget, Func<IOutputTarget, ITemplate> createTemplateInstance);
    /// <summary>
    /// As RegisterTemplate, but a target's settings for the template must apply to the model.
    /// </summary>
    void RegisterTemplateForModel<TModel>(string templateId, TModel model, Func<IOutputTarget, ITemplate> createTemplateInstance);
    void RegisterTemplateInRole(string role, ITemplate template);
    void RegisterTemplateInRoleForModel(string role, object model, ITemplate template);
}
