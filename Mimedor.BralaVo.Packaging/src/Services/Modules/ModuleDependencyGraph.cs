/*
 * Wraps the top-level dependency nodes as a read-only list; each node carries its own children.
 */
using System.Collections.Generic;

namespace Mimedor.BralaVo.Packaging.Services.Modules;

internal class ModuleDependencyGraph
{
    public  ModuleDependencyGraph(IReadOnlyList<ModuleDependency> dependencies)
    {
        Dependencies = dependencies;
    }

    public IReadOnlyList<ModuleDependency> Dependencies { get; }
}
