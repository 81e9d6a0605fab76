/*
 * Selects the factory extensions that implement a given type and runs an action on each.
 * FindFactoryExtensions sorts by Order, then Id, so every caller runs extensions in that order,
 * and the cancellation token is checked before each one. ExecuteFactoryExtensionAsTask selects
 * before starting the tracked task. It passes the match count to TaskTracker.StartTask and runs
 * each extension as a subtask named after its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mimedor.Plugins;

namespace Mimedor.SoftwareFactory;

internal static class FactoryExtensionHelper
{
    internal static void ExecuteFactoryExtension<TImplements>(this IEnumerable<IFactoryExtension> factoryExtensions, Action<TImplements> action, CancellationToken ct = default)
    {
        var extensions = factoryExtensions.FindFactoryExtensions<TImplements>();
        foreach (var extension in extensions)
        {
            ct.ThrowIfCancellationRequested();
            action(extension);
        }
    }

    internal static void ExecuteFactoryExtensionAsTask<TImplements>(this IEnumerable<IFactoryExtension> factoryExtensions, string description, Action<TImplements> action, CancellationToken ct = default)
    {
        var relevantExtensions = factoryExtensions.FindFactoryExtensions<TImplements>();
        TaskTracker.StartTask(description, task =>
        {
            foreach (var relevantExtension in relevantExtensions)
            {
                task.StartSubTask($"Executing {relevantExtension.GetType().FullName}", () => action(relevantExtension), null, ct);
            }
        }, relevantExtensions.Count, ct);
    }

    public static IList<TImplements> FindFactoryExtensions<TImplements>(this IEnumerable<IFactoryExtension> factoryExtensions, CancellationToken ct = default)
    {
        List<TImplements> result = [];
        foreach (var factoryExtension in factoryExtensions
                     .OrderBy(x => x.Order)
                     .ThenBy(x => x.Id))
        {
            ct.ThrowIfCancellationRequested();
            var type = factoryExtension.GetType();
            // Checking the runtime type also matches base classes and interfaces, so an extension
            // implementing two requested interfaces is returned for either.
            if (typeof(TImplements).IsAssignableFrom(type))
            {
                result.Add((TImplements)factoryExtension);
            }
        }

        return result;
    }
}
