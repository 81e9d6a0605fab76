/*
 * Tests whether a substring occurs under a chosen comparison; an empty value always matches,
 * because IndexOf returns 0 for it.
 */
using System;
using System.Diagnostics;

namespace Mimedor.BralaVo.Packager.Utils
{
    [DebuggerStepThrough]
    public static class StringHelper
    {
        public static bool Contains(string @string, string value, StringComparison stringComparison)
        {
            return @string.IndexOf(value, stringComparison) >= 0;
        }
    }
}
