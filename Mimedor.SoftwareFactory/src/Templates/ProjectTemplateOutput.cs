/*
 * Adds the owning project to a template output. The base constructor still rejects a null
 * template.
 */
using Mimedor.SoftwareFactory.Engine;
using Mimedor.SoftwareFactory.Engine.Runtime;
using Mimedor.Templates;

namespace Mimedor.SoftwareFactory.Templates
{
    internal class ProjectTemplateOutput : TemplateOutput, Engine.IProjectOutput
    {
        public ProjectTemplateOutput(IOutputTargetManager project, ITemplate template) : base(template)
        {
            Project = project;
        }

        public IOutputTargetManager Project { get; }
    }
}
