/*
 * Lists the file extensions of package files and their search patterns. The repeated "xml" entries
 * collapse in the HashSet, leaving two extensions and two patterns, such as "*.pkg.config".
 */
using System.Collections.Generic;
using System.Linq;

namespace Mimedor.BralaVo.Agent.Persistence
{
    public static class PersistenceMetadata
    {
        public static readonly IReadOnlyCollection<string> PackageFileExtensions = new HashSet<string>(new[]
        {
            "pkg.config",
            "xml",
            "xml",
            "xml",
            "xml",
            "xml"
        });

        public static readonly IReadOnlyCollection<string> PackageFileExtensionPatterns = PackageFileExtensions.Select(x => $"*.{x}").ToArray();
    }
}
