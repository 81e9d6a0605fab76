using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace Mimedor.Utils;

/// <summary>
/// Compiled regular expressions by pattern, built once per process.
/// </summary>
public static class RegexCache
{
    private static readonly ConcurrentDictionary<string, Regex> Cache = new();

    public static Regex Get(string pattern)
    {
        return Cache.GetOrAdd(pattern, x => new Regex(x, RegexOptions.Compiled));
    }
}
