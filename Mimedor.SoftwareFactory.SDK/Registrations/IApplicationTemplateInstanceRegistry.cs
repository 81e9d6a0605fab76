using System;
using Mimedor.Templates;

namespace Mimedor.Registrations;

public interface IApplicationTemplateInstanceRegistry
{
    /// <summary>
    /// A template disabled in the configuration is skipped.
    /// </summary>
    void RegisterApplicationTemplate(string templateId, Func<ITemplate> createTemplateInstance);
}
