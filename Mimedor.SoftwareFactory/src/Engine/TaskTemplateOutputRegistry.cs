using System.Collections.Generic;
using Mimedor.Engine;
using Mimedor.SoftwareFactory.Templates;
using Mimedor.Templates;

namespace Mimedor.SoftwareFactory.Engine;

/// <summary>
/// Collects the outputs a module task registers, in registration order, for the module task
/// processor to publish.
/// </summary>
internal class TaskTemplateOutputRegistry : IOutputRegistry, ITemplateOutputProvider
{
    private readonly List<ITemplateOutput> _templateOutputs = new();

    public void Register(ITemplate template)
    {
        _templateOutputs.Add(new TemplateOutput(template));
    }

    public void Register(string filePath, string content)
    {
        _templateOutputs.Add(new SimpleTemplateOutput(filePath, content));
    }

    public ITemplateOutput[] GetTemplateOutputs() => _templateOutputs.ToArray();
}
