/*
 * Works out which modules to install from the required requests and the ones already installed, by
 * walking module configurations depth-first with an explicit stack. For each visited module, its
 * declared dependencies and interop dependencies are merged into one map of install entries keyed
 * by module id. Interop dependencies come from two directions: those the module declares toward
 * packages already in the map, and those that previously seen modules declare toward it. Each edge
 * also becomes a child node, so the tree can be returned as a graph. The final list is ordered by
 * a designer-config rank, then by deepest position in the graph, then by id.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using Mimedor.Engine;
using Mimedor.BralaVo.Agent.Persistence.Model;
using Mimedor.BralaVo.Agent.Persistence.Model.Common;
using Mimedor.BralaVo.Agent.Persistence.Model.Module;
using Mimedor.BralaVo.Agent.Services.Api;
using Mimedor.BralaVo.Common.NuGet.Versioning;
using Mimedor.BralaVo.Packaging.Types;
using Mimedor.Utils.Logging;
using PersistenceModuleDependency = Mimedor.BralaVo.Agent.Persistence.Model.Module.ModuleDependency;

namespace Mimedor.BralaVo.Packaging.Services.Modules;

internal static class ModuleDependencySolver
{
    /// <summary>
    /// Only entries created for discovered dependencies receive minimumDependencyModuleVersions.
    /// Required and already-installed entries are built with null instead.
    /// </summary>
    public static ModuleDependencySolution GetSolutionFor(
        IModuleDataProvider moduleDataProvider,
        IReadOnlyDictionary<string, NuGetVersion> minimumDependencyModuleVersions,
        IEnumerable<ModuleInstallationRequest> alreadyInstalled,
        IEnumerable<ModuleInstallationRequest> required)
    {
        var interopModuleLookup = new InteropModuleLookup();

        // Required requests become root nodes with no parent, and the given version serves as both
        // the requested and the resolved version. Sorting by id makes the stack order and the
        // resulting graph deterministic.
        var baseDependencies = required
            .OrderBy(x => x.Id)
            .Select(x => new ModuleDependency(null, x.Id, x.Version, x.Version, x.Settings))
            .ToImmutableList();

        // ToDictionary throws if two required requests share an id.
        var moduleMap = baseDependencies
            .ToDictionary(
                module => module.ModuleId,
                module => new ModuleToInstall(new ModuleInstallationRequest(module.ModuleId, module.Version, module.Settings, new BaseRequestSource()), null));

        foreach (var module in alreadyInstalled)
        {
            // A module that is both required and installed is skipped here, so the required
            // request alone defines it and its installed configuration is never registered for
            // interop.
            if (baseDependencies.Any(y => y.ModuleId == module.Id))
            {
                continue;
            }

            // The empty callback ignores a missing configuration. A found one has its interop
            // declarations registered so modules visited later can pick them up, even though
            // installed modules are never walked themselves.
            var config = moduleDataProvider.GetConfiguration(module.Id, module.Version, () => { });
            if (config is not null)
            {
                interopModuleLookup.Add(config);
            }
            var request = module with { Source = new AlreadyInstalledRequestSource(module.Settings) };

            // An id repeated in alreadyInstalled reaches this branch and is added as another
            // requester of the existing entry.
            if (moduleMap.TryGetValue(module.Id, out var alreadyDefined))
            {
                alreadyDefined.AddRequiredBy(request);
            }
            else
            {
                moduleMap.Add(module.Id, new ModuleToInstall(request, null));
            }
        }

        // Each cache key is expanded only once. A node whose key was already seen stays attached
        // to its parent in the graph but gets no children of its own.
        var resolvedModuleCache = new HashSet<ModuleDependency.CacheKey>();
        var stack = new Stack<ModuleDependency>(baseDependencies);
        while (stack.TryPop(out var dependency))
        {
            if (!resolvedModuleCache.Add(dependency.GetCacheKey()))
            {
                continue;
            }
            var currentCaptured = dependency;
            // The callback logs the missing module followed by each ancestor up the parent chain,
            // e.g. "Module C version 2.0 could not be found, requested by:" then "B version [1.0,)
            // (resolved: 1.1)" on the next line, then the same for A.
            var config = moduleDataProvider.GetConfiguration(dependency.ModuleId, dependency.Version, () =>
            {
                var failure = new StringBuilder();
                failure.Append($"Module {currentCaptured.ModuleId} version {currentCaptured.Version} could not be found");
                for (var parent = currentCaptured.Parent; parent is not null; parent = parent.Parent)
                {
                    failure.AppendLine(", requested by:");
                    failure.Append($"{parent.ModuleId} version {parent.RequestedVersion} (resolved: {parent.Version})");
                }
                Log.Failure(failure.ToString());
            });
            if (config is null)
            {
                throw new Exception("An error occurred trying to get details of the module, additional information may be available above.");
            }
            var source = new ModuleRequestSource(dependency.ModuleId, dependency.Version);
            // A plain dependency cycle aborts the whole solve. An interop cycle is only stored on
            // the node: its children are still created and attached, but they are not pushed, so
            // the walk stops there.
            CheckForCycle(dependency, out var interopCycle, out var dependencyCycle);
            if (dependencyCycle is not null)
            {
                throw new InvalidOperationException("Module dependency cycle detected: " + dependencyCycle);
            }

            dependency.InteropCycle = interopCycle;

            // The configuration is registered before the reverse lookup below runs, so the lookup
            // also sees this module's own declarations.
            interopModuleLookup.Add(config);

            foreach (var moduleDependency in config.Dependencies.OrderBy(x => x.ModuleId))
            {
                // Settings declared on the dependency are combined with the parent's settings, so
                // settings flow down every path from a root.
                var currentSettings = moduleDependency.GetModuleInstallationSettings().And(dependency.Settings);
                var request = new ModuleInstallationRequest(moduleDependency.ModuleId, moduleDependency.VersionSpec, currentSettings, source);

                if (moduleMap.TryGetValue(moduleDependency.ModuleId, out var alreadyDefined))
                {
                    alreadyDefined.AddRequiredBy(request);
                }
                else
                {
                    alreadyDefined = new ModuleToInstall(request, minimumDependencyModuleVersions);
                    moduleMap.Add(moduleDependency.ModuleId, alreadyDefined);
                }

                // The child's resolved version is read from the map entry after this request has
                // been added to it.
                var nextDependency = new ModuleDependency(dependency, moduleDependency.ModuleId, moduleDependency.VersionSpec, alreadyDefined.Version.ToString(),
                    currentSettings);
                dependency.AddDependency(nextDependency);

                if (dependency.InteropCycle is null)
                {
                    stack.Push(nextDependency);
                }
            }

            foreach (var interop in config.Interoperability.OrderBy(x => x.PackageId))
            {
                // An interop declaration applies only if its target package is already in the map
                // and that entry's version falls within the declared spec. A target that joins the
                // map later is handled by the reverse lookup when the target itself is visited.
                if (!moduleMap.TryGetValue(interop.PackageId, out var alreadyDefined) ||
                    !alreadyDefined.Version.IsWithin(interop.VersionSpec))
                {
                    continue;
                }

                var interopSource = new InteropRequestSource(config.Id, config.Version, interop.PackageId);

                foreach (var moduleDependency in interop.Dependencies)
                {
                    var thisSettings = moduleDependency.GetModuleInstallationSettings().And(dependency.Settings);
                    var existingModule = moduleMap.GetValueOrDefault(moduleDependency.ModuleId);

                    // When the interop dependency is the target package itself, the settings
                    // already on that entry are merged in as well.
                    if (existingModule is not null && interop.PackageId == moduleDependency.ModuleId)
                    {
                        thisSettings = thisSettings.And(existingModule.Settings);
                    }

                    var request = new ModuleInstallationRequest(moduleDependency.ModuleId, moduleDependency.VersionSpec, thisSettings, interopSource);

                    if (existingModule is not null)
                    {
                        existingModule.AddRequiredBy(request);
                    }
                    else
                    {
                        existingModule = new ModuleToInstall(request, minimumDependencyModuleVersions);
                        moduleMap.Add(moduleDependency.ModuleId, existingModule);
                    }

                    // The true flag marks an interop declared by the module being visited. The
                    // reverse pass below passes false.
                    var nextDependency = new ModuleInteropDependency(dependency, config.Id, config.Version, true, moduleDependency.ModuleId, moduleDependency.VersionSpec,
                        existingModule.Version.ToString(), thisSettings);
                    dependency.AddDependency(nextDependency);

                    if (dependency.InteropCycle is null)
                    {
                        stack.Push(nextDependency);
                    }
                }
            }

            // This is the reverse direction. Modules registered earlier, whether installed ones or
            // ones already visited, that declare interop toward this module with a spec covering
            // its version have their interop dependencies attached under this node.
            foreach (var module in interopModuleLookup.Find(config.Id, config.Version))
            {
                var interopSource = new InteropRequestSource(module.Module.Id, module.Module.Version, config.Id);
                foreach (var moduleDependency in module.Dependencies)
                {
                    var thisSettings = moduleDependency.GetModuleInstallationSettings().And(dependency.Settings);
                    var existingModule = moduleMap.GetValueOrDefault(moduleDependency.ModuleId);

                    if (existingModule is not null && module.Module.Id == moduleDependency.ModuleId)
                    {
                        thisSettings = thisSettings.And(existingModule.Settings);
                    }

                    var request = new ModuleInstallationRequest(moduleDependency.ModuleId, moduleDependency.VersionSpec, thisSettings, interopSource);

                    if (existingModule is not null)
                    {
                        existingModule.AddRequiredBy(request);
                    }
                    else
                    {
                        existingModule = new ModuleToInstall(request, minimumDependencyModuleVersions);
                        moduleMap.Add(moduleDependency.ModuleId, existingModule);
                    }

                    var nextDependency = new ModuleInteropDependency(dependency, module.Module.Id, module.Module.Version, false, moduleDependency.ModuleId, moduleDependency.VersionSpec,
                        existingModule.Version.ToString(), thisSettings);
                    dependency.AddDependency(nextDependency);

                    if (dependency.InteropCycle is null)
                    {
                        stack.Push(nextDependency);
                    }
                }
            }
        }

        // Depths are computed only after the whole graph has been built.
        var maxDepths = GetMaxDependencyDepths(baseDependencies);

        // Entries are kept only if they are top-level requests or not solely already installed.
        // Rank 0 goes to modules with no designer configs or with one that provides output
        // targets, rank 1 to those with other designer configs, and rank 2 to an empty config
        // list.
        return new ModuleDependencySolution(moduleMap.Values
            .Where(x => x.IsTopLevelRequest || !x.IsAlreadyInstalledOnly)
            .OrderBy(module =>
            {
                var designerConfigs = moduleDataProvider.GetDesignerConfigs(module.Id, module.Version.ToString());
                if (designerConfigs is null)
                {
                    return 0;
                }

                if (designerConfigs.Any(x => x.ProvidesOutputTargets()))
                {
                    return 0;
                }

                return designerConfigs.Count > 0
                    ? 1
                    : 2;
            })
            .ThenBy(x => maxDepths[x.Id])
            .ThenBy(x => x.Id)
            .ToImmutableList()
            , new ModuleDependencyGraph(baseDependencies));
    }

    /// <summary>
    /// Visits every node reachable from the roots without de-duplication, so repeated subtrees are
    /// walked again, and keeps the largest Depth seen per module id. For example, if C appears at
    /// depths 1 and 2, it records 2.
    /// </summary>
    private static Dictionary<string, int> GetMaxDependencyDepths(ImmutableList<ModuleDependency> baseDependencies)
    {
        var result = new Dictionary<string, int>();
        var stack = new Stack<ModuleDependency>(baseDependencies);

        while (stack.TryPop(out var dependency))
        {
            var existingDepth = result.GetValueOrDefault(dependency.ModuleId, 0);
            result[dependency.ModuleId] = Math.Max(dependency.Depth, existingDepth);

            foreach (var child in dependency.Dependencies.OrderBy(x => x.ModuleId))
            {
                stack.Push(child);
            }

            foreach (var child in dependency.InteropDependencies.OrderBy(x => x.ModuleId))
            {
                stack.Push(child);
            }
        }

        return result;
    }

    /// <summary>
    /// Walks from the node up through its parents and stops at the first ancestor whose id matches
    /// case-insensitively. Ids are pushed onto a stack, so the joined path reads from that ancestor
    /// down to the node, for example "A -&gt; B (interop) -&gt; A".
    /// </summary>
    private static void CheckForCycle(ModuleDependency dependency, out string interopCycle, out string dependencyCycle)
    {
        var moduleId = dependency.ModuleId;
        var passesThroughInterop = false;
        var path = new Stack<string>();

        for (var current = dependency; current is not null; current = current.Parent)
        {
            var isInterop = current is ModuleInteropDependency;
            path.Push(isInterop ? current.ModuleId + " (interop)" : current.ModuleId);
            if (isInterop)
            {
                // Both the starting node and the matching ancestor count here, so an interop node
                // at either end makes the cycle an interop cycle.
                passesThroughInterop = true;
            }

            if (!ReferenceEquals(current, dependency) && string.Equals(current.ModuleId, moduleId, StringComparison.OrdinalIgnoreCase))
            {
                if (passesThroughInterop)
                {
                    interopCycle = string.Join(" -> ", path);
                    dependencyCycle = null;
                    return;
                }

                interopCycle = null;
                dependencyCycle = string.Join(" -> ", path);
                return;
            }
        }

        interopCycle = null;
        dependencyCycle = null;
    }

    /// <summary>
    /// Indexes interop declarations by target package id, then by declaring module id, holding one
    /// configuration per declaring module.
    /// </summary>
    private class InteropModuleLookup
    {
        private readonly Dictionary<string, Dictionary<string, FromModule>> _lookups = new(); // toModuleId, fromModuleId, config

        public void Add(ModuleConfigurationPersistable module)
        {
            // NuGetVersion.Parse throws if the configuration's version string is not a valid
            // version.
            var moduleVersion = NuGetVersion.Parse(module.Version);
            foreach (var interops in module.Interoperability.GroupBy(x => x.PackageId))
            {
                if (!_lookups.TryGetValue(interops.Key, out var lookup))
                {
                    lookup = new Dictionary<string, FromModule>();
                    _lookups.Add(interops.Key, lookup);
                }

                // Only the highest version of a declaring module is kept. An equal version keeps
                // the entry that was registered first.
                if (!lookup.TryGetValue(module.Id, out var existing) || existing.Version < moduleVersion)
                {
                    var config = new FromModule(module, moduleVersion, interops.ToImmutableArray());
                    lookup[module.Id] = config;
                }
            }
        }

        /// <summary>
        /// A declaring module matches if any of its entries for the target covers the given
        /// version. Its dependencies are then flattened across all of its entries for that target,
        /// including entries whose spec did not match.
        /// </summary>
        public IEnumerable<(ModuleConfigurationPersistable Module, IEnumerable<PersistenceModuleDependency> Dependencies)> Find(string moduleId, string version)
        {
            if (!_lookups.TryGetValue(moduleId, out var interopModules))
            {
                return [];
            }

            var parsedVersion = NuGetVersion.Parse(version);
            return interopModules.Values
                .Where(x => x.Interops.Any(interop => parsedVersion.IsWithin(interop.VersionSpec)))
                .Select(x => (x.Module, x.Interops.SelectMany(y => y.Dependencies)));
        }

        /// <summary>
        /// The parsed version is stored so later registrations can be compared without parsing
        /// again.
        /// </summary>
        private record FromModule(
            ModuleConfigurationPersistable Module,
            NuGetVersion Version,
            IReadOnlyCollection<PackageInteroperability> Interops);
    }
}
