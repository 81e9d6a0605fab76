/*
 * Models one node in a module dependency tree: a module id, the version that was requested, the
 * version actually used, and its install settings. Each node holds child lists for ordinary and
 * interop dependencies. Adding a child raises Depth up the Parent chain, so each node keeps the
 * length of the longest chain below it. CacheKey groups nodes that share a module, a version and
 * the settings flags. ToString renders the node as one report line.
 */
using System.Collections.Generic;
using Mimedor.BralaVo.Agent.Persistence.Model;

namespace Mimedor.BralaVo.Packaging.Services.Modules;

internal class ModuleDependency
{
    private readonly List<ModuleDependency> _dependencies;
    private readonly List<ModuleInteropDependency> _interopDependencies;

    public ModuleDependency(ModuleDependency? parent, string moduleId, string requestedVersion, string version, ModuleInstallationSettings settings)
    {
        _dependencies = new List<ModuleDependency>();
        _interopDependencies = new List<ModuleInteropDependency>();

        Parent = parent;
        ModuleId = moduleId;
        RequestedVersion = requestedVersion;
        Version = version;
        Settings = settings;
    }

    public ModuleDependency? Parent { get; }
    public string ModuleId { get; }
    public string RequestedVersion { get; }
    public string Version { get; }
    public IReadOnlyList<ModuleDependency> Dependencies => _dependencies;
    public IReadOnlyList<ModuleInteropDependency> InteropDependencies => _interopDependencies;
    public ModuleInstallationSettings Settings { get; }
    public string? InteropCycle { get; set; }
    public int Depth { get; private set; }
    
    /// <summary>
    /// Built from the module id, the resolved Version and only these four settings flags. Any other
    /// setting is left out of the key.
    /// </summary>
    public CacheKey GetCacheKey() => new CacheKey(ModuleId, Version, Settings.EnableFactoryExtensions, Settings.InstallDesigners, Settings.InstallTemplateOutputs, Settings.InstallDesignerMetadata);

    /// <summary>
    /// A leaf keeps depth 0. If A (depth 0) is added to B, B becomes 1, and B's parent gets
    /// UpdateDepth(1) and becomes 2. The walk stops at the first ancestor already deeper than the
    /// incoming depth. It follows the Parent given at construction, not the node the child was
    /// added to.
    /// </summary>
    private void UpdateDepth(int dependencyDepth)
    {
        if (Depth > dependencyDepth)
        {
            return;
        }

        Depth = dependencyDepth + 1;
        Parent?.UpdateDepth(Depth);
    }

    public void AddDependency(ModuleDependency dependency)
    {
        _dependencies.Add(dependency);
        UpdateDepth(dependency.Depth);
    }

    public void AddDependency(ModuleInteropDependency dependency)
    {
        _interopDependencies.Add(dependency);
        UpdateDepth(dependency.Depth);
    }
    
    public record CacheKey(string ModuleId, string ModuleVersion, bool EnableFactoryExtensions, bool InstallDesigners, bool InstallTemplateOutputs, bool InstallDesignerMetadata);

    public override string ToString()
    {
        var interop = InteropCycle != null
            ? " (halted due to detection of interop dependency cycle: " + InteropCycle + ")"
            : string.Empty;

        // For example, requested 1.0 but using 1.2 gives "X 1.0, but using higher version 1.2
        // ...". When the two match, only the version is shown.
        var suffix = RequestedVersion == Version
            ? RequestedVersion
            : RequestedVersion + ", but using higher version " + Version + " for dependency checking as already installed and/or required";

        return $"{ModuleId} {suffix}{interop}";
    }
}
