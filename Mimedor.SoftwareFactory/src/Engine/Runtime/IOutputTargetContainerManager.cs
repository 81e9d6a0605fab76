/*
 * An output target manager that also lists the ids of targets it references.
 */
using System.Collections.Generic;
using Mimedor.Engine;

namespace Mimedor.SoftwareFactory.Engine.Runtime;

public interface IOutputTargetContainerManager : IOutputTargetManager
{
    IEnumerable<string> ReferencedOutputTargetIds { get; }
}
