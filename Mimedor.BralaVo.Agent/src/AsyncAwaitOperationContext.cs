/*
 * Keeps a header dictionary per async flow: SetHeaders stores it in an AsyncLocal, and Headers
 * reads whatever the current execution context carries, or null if nothing was set.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Mimedor.BralaVo.CrossCutting;

namespace Mimedor.BralaVo.Agent;

public class AsyncAwaitOperationContext : IOperationContext
{
    static AsyncAwaitOperationContext()
    {
        // Runs once, on first use of the type, registering the single private instance with
        // OperationContext.
        OperationContext.Set(new AsyncAwaitOperationContext());
    }

    private AsyncAwaitOperationContext()
    {
    }

    internal static void SetHeaders(IDictionary<string, string> headers)
    {
        // The wrapper is read-only but not a copy, so later changes to the passed dictionary show
        // through Headers.
        AsyncLocal.Value = new ReadOnlyDictionary<string, string>(headers);
    }

    private static readonly AsyncLocal<IReadOnlyDictionary<string, string>> AsyncLocal = new();

    public IReadOnlyDictionary<string, string> Headers => AsyncLocal.Value;
}
