/*
 * Pairs a loaded package with the targets it installs into and the id of the module that owns it;
 * all three are set once in the constructor and have no setters.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;

namespace Mimedor.BralaVo.Agent.Persistence.Model.Module;

public class ModulePackageInstallation
{
    public ModulePackageInstallation(IEnumerable<string> targets, PackageModelPersistable package, string moduleId)
    {
        Targets = targets;
        Package = package;
        ModuleId = moduleId;
    }

    public IEnumerable<string> Targets { get; }
    public PackageModelPersistable Package { get; }
    public string ModuleId { get; }
}
