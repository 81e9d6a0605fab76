/*
 * Static holder for one process-wide IOperationContext; Set replaces it for all callers, and
 * reading Headers before any Set throws.
 */
using System.Collections.Generic;

namespace Mimedor.BralaVo.CrossCutting
{
    public static class OperationContext
    {
        private static IOperationContext _context = null!;
        public static void Set(IOperationContext context)
        {
            _context = context;
        }

        public static IReadOnlyDictionary<string, string> Headers => _context.Headers;
    }
}
