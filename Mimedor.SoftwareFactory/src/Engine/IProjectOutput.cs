/*
 * A template output that also exposes its output target manager as Project.
 */
using Mimedor.SoftwareFactory.Engine.Runtime;

namespace Mimedor.SoftwareFactory.Engine;

public interface IProjectOutput : ITemplateOutput
{
    IOutputTargetManager Project { get; }
}
