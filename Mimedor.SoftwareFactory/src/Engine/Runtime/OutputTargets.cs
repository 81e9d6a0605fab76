/*
 * Registry of every output target in an application, plus lookups that are derived once the
 * registry is complete. Add and AddContainer index the targets by id and by parent id.
 * BuildLookups then works out, for each container and its descendants, the owning container, the
 * set of target ids it may access, and which containers reference it. IsAccessibleTo,
 * TryGetContainer, GetReferencing and HasReferences throw until BuildLookups has run. The results
 * are not rebuilt on later adds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Mimedor.Engine;
using Mimedor.Utils.Logging;

namespace Mimedor.SoftwareFactory.Engine.Runtime;

internal class OutputTargets
{
    protected readonly Dictionary<string, IOutputTargetManager> TargetsById = new();
    /// <summary>
    /// Lists the direct children of each parent id; GetDescendants walks the tree through this map.
    /// </summary>
    protected readonly Dictionary<string, List<IOutputTargetManager>> TargetsByParentId = new();
    protected readonly Dictionary<string, IOutputTargetContainerManager> ContainersById = new();
    /// <summary>
    /// This field and the two after it stay null until BuildLookups, and the query methods use that
    /// null to detect misuse.
    /// </summary>
    protected Dictionary<string, IOutputTargetContainerManager> ContainerTargetsByTargetId;
    protected Dictionary<string, HashSet<string>> AccessibleTargetIdsByTargetId;
    protected Dictionary<string, HashSet<IOutputTargetContainerManager>> ReferencingTargetsByTargetId;
    /// <summary>
    /// Null means the lookups are not built yet; otherwise it is true if any container references
    /// another container.
    /// </summary>
    private bool? _hasReferences;

    public IReadOnlyCollection<IOutputTargetManager> AllOutputTargets => TargetsById.Values;

    public void Add(IOutputTargetManager outputTarget)
    {
        if (ContainersById.ContainsKey(outputTarget.Id))
        {
            throw new Exception($"Output Target [{outputTarget.Name}] is already registered with Id [{outputTarget.Id}]");
        }

        // Targets without a parent id are roots and are only stored by id.
        if (!string.IsNullOrWhiteSpace(outputTarget.Parent?.Id))
        {
            if (!TargetsByParentId.TryGetValue(outputTarget.Parent.Id, out var children))
            {
                children = [];
                TargetsByParentId.Add(outputTarget.Parent.Id, children);
            }
            children.Add(outputTarget);
        }

        TargetsById.Add(outputTarget.Id, outputTarget);
    }

    public void AddContainer(IOutputTargetContainerManager container)
    {
        // Registers the container as an ordinary target first, so that it also appears in
        // TargetsById and under its parent.
        Add(container);
        ContainersById.Add(container.Id, container);
    }

    public bool IsAccessibleTo(IOutputTarget outputTarget, IOutputTarget accessibleTo)
    {
        if (AccessibleTargetIdsByTargetId == null)
        {
            throw new InvalidOperationException("BuildLookups has not been called yet");
        }

        // With no references at all, every target is accessible to every other. Otherwise the
        // indexer throws KeyNotFoundException for a target that lies under no container.
        return !HasReferences() || AccessibleTargetIdsByTargetId[accessibleTo.Id].Contains(outputTarget.Id);
    }

    public bool TryGetById(string id, [MaybeNullWhen(false)] out IOutputTargetManager outputTarget) => TargetsById.TryGetValue(id, out outputTarget);

    public bool TryGetContainer(IOutputTargetManager outputTarget, [MaybeNullWhen(false)] out IOutputTargetContainerManager container)
    {
        if (ContainerTargetsByTargetId == null)
        {
            throw new InvalidOperationException("BuildLookups has not been called yet");
        }

        return ContainerTargetsByTargetId.TryGetValue(outputTarget.Id, out container);
    }

    public IEnumerable<IOutputTargetContainerManager> GetReferencing(IOutputTargetContainerManager outputTarget)
    {
        if (ReferencingTargetsByTargetId == null)
        {
            throw new InvalidOperationException("BuildLookups has not been called yet");
        }

        if (!ReferencingTargetsByTargetId.TryGetValue(outputTarget.Id, out var result))
        {
            return [];
        }

        return result;
    }

    public bool HasReferences()
    {
        if (!_hasReferences.HasValue)
        {
            throw new InvalidOperationException("BuildLookups has not been called yet");
        }

        return _hasReferences.Value;
    }

    /// <summary>
    /// For each container, starts the accessible set with the container itself. It then does a
    /// breadth-first walk over the referenced containers, adding each one and its descendants.
    /// Finally it adds the container's own descendants. For example, if A references B, and B has
    /// child b1, then A's set is {A, B, b1} plus A's own descendants. Every descendant of A shares
    /// that same set instance.
    /// </summary>
    public void BuildLookups()
    {
        AccessibleTargetIdsByTargetId = new();
        ContainerTargetsByTargetId = new();
        ReferencingTargetsByTargetId = new();
        _hasReferences = false;

        foreach (var (_, container) in ContainersById)
        {
            var accessibleTargetIds = new HashSet<string>
            {
                container.Id
            };

            AccessibleTargetIdsByTargetId.Add(container.Id, accessibleTargetIds);

            // Records A as referencing each of its direct references; the emitter follows this map
            // outward.
            var referenced = GetReferenced(container);

            foreach (var reference in referenced)
            {
                if (!ReferencingTargetsByTargetId.TryGetValue(reference.Id, out var refs))
                {
                    refs = [];
                    ReferencingTargetsByTargetId.Add(reference.Id, refs);
                }

                refs.Add(container);
            }

            var queue = new Queue<IOutputTargetContainerManager>(referenced);
            while (queue.TryDequeue(out var queueItem))
            {
                _hasReferences = true;
                // HashSet.Add returning false marks a container that was already visited, which
                // stops reference cycles such as A→B→A.
                if (accessibleTargetIds.Add(queueItem.Id))
                {
                    foreach (var childReference in GetReferenced(queueItem))
                    {
                        queue.Enqueue(childReference);
                    }

                    foreach (var childTarget in GetDescendants(queueItem).ToArray())
                    {
                        accessibleTargetIds.Add(childTarget.Id);
                    }
                }
            }

            ContainerTargetsByTargetId.Add(container.Id, container);

            foreach (var child in GetDescendants(container))
            {
                accessibleTargetIds.Add(child.Id);

                AccessibleTargetIdsByTargetId.Add(child.Id, accessibleTargetIds);

                // The nearest container found walking up from the child, which may be a nested
                // container rather than the outer one.
                if (TryDetermineContainer(child, out var parentContainer))
                {
                    ContainerTargetsByTargetId.Add(child.Id, parentContainer);
                }
            }
        }
    }

    /// <summary>
    /// Walks up the Parent links, starting with the target itself. It stops at the first container,
    /// or fails once a parent is missing or unregistered.
    /// </summary>
    private bool TryDetermineContainer(IOutputTargetManager outputTarget, [MaybeNullWhen(false)] out IOutputTargetContainerManager container)
    {
        do
        {
            if (outputTarget is IOutputTargetContainerManager outputTargetContainer)
            {
                container = outputTargetContainer;
                return true;
            }
        }
        while (outputTarget.Parent != null && TargetsById.TryGetValue(outputTarget.Parent.Id, out outputTarget));

        container = null;
        return false;
    }

    private IOutputTargetContainerManager[] GetReferenced(IOutputTargetContainerManager container)
    {
        // The indexer throws KeyNotFoundException if a referenced id was never added.
        var referencedOutputTargets = container.ReferencedOutputTargetIds
            .Select(x => TargetsById[x]).ToArray();

        foreach (var unsupportedReference in referencedOutputTargets
            .Where(x => x is not IOutputTargetContainerManager))
        {
            Log.Warning($"Ignoring output target \"{container.Name}\" [{container.Id}] reference \"{unsupportedReference.Name}\" [{unsupportedReference.Id}] " +
                        $"it is not an output target container");
        }

        // References that are not containers are logged above and then dropped here.
        return referencedOutputTargets.OfType<IOutputTargetContainerManager>().ToArray();
    }

    /// <summary>
    /// Yields descendants depth-first, each child before its own subtree. It treats a depth of 1000
    /// as a parent/child cycle, because a cycle would otherwise recurse without end.
    /// </summary>
    private IEnumerable<IOutputTargetManager> GetDescendants(IOutputTargetManager current, int currentDepth = 0)
    {
        if (currentDepth >= 1000)
        {
            throw new Exception($"Cyclic parent/child relationship detected with output target \"{current.Name}\" [{current.Id}]");
        }

        if (!TargetsByParentId.TryGetValue(current.Id, out var children))
        {
            yield break;
        }

        foreach (var child in children)
        {
            yield return child;
            foreach (var descendant in GetDescendants(child, currentDepth + 1))
            {
                yield return descendant;
            }
        }
    }
}
