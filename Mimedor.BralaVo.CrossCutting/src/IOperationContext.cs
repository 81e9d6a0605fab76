/*
 * Read-only view of string headers, keyed by name, for the current operation.
 */
using System.Collections.Generic;

namespace Mimedor.BralaVo.CrossCutting
{
    public interface IOperationContext
    {
        IReadOnlyDictionary<string, string> Headers { get; }
    }
}
