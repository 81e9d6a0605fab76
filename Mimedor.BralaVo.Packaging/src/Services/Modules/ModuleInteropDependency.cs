/*
 * A dependency node that exists because of interop between this module and another. It records the
 * other module's id and version, and whether the interop was triggered by the module itself.
 */
using System;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Packaging.Services.Modules;

internal class ModuleInteropDependency : ModuleDependency
{
    public ModuleInteropDependency(
        ModuleDependency parent,
        string otherModuleId,
        string otherModuleVersion,
        bool triggeredBySelf,
        string moduleId,
        string requestedVersion,
        string version,
        ModuleInstallationSettings settings)
        : base(parent, moduleId, requestedVersion, version, settings)
    {
        OtherModuleId = otherModuleId;
        OtherModuleVersion = otherModuleVersion;
        TriggeredBySelf = triggeredBySelf;
    }

    public string OtherModuleId { get; }
    public string OtherModuleVersion { get; }
    public bool TriggeredBySelf { get; }

    /// <summary>
    /// The "triggered by" part reads "self" when TriggeredBySelf is true, otherwise the other
    /// module's id, for example "A 2.0 (interop with B 1.0, triggered by B)". Unlike the base node,
    /// the requested version is not shown.
    /// </summary>
    public override string ToString()
    {
        var other = TriggeredBySelf ? "self" : OtherModuleId;
        var interop = InteropCycle != null
            ? ", halted due to detection of interop dependency cycle: " + InteropCycle
            : string.Empty;

        return $"{ModuleId} {Version} (interop with {OtherModuleId} {OtherModuleVersion}, triggered by {other}{interop})";
    }
}
