using Mimedor.BralaVo.Common.NuGet.Versioning;

namespace Mimedor.BralaVo.Common
{
    /// <summary>
    /// The version of the desktop client that the process serves, set once from the command line,
    /// the request or the execution context. Null until set.
    /// </summary>
    public static class ClientVersion
    {
        public static string Version { get; private set; }

        public static SemanticVersion SemanticVersion => Version == null ? null : SemanticVersion.Parse(Version);

        public static void SetVersion(string version)
        {
            Version = version;
        }

        /// <summary>
        /// A missing range, or an unknown client version, counts as compatible. Otherwise the
        /// client version must fall inside the range, such as [3.0,4.0).
        /// </summary>
        public static bool IsCompatible(string supportedClientVersions)
        {
            if (string.IsNullOrWhiteSpace(supportedClientVersions) || Version == null)
            {
                return true;
            }

            return VersionRange.TryParse(supportedClientVersions, out var range) &&
                   range.Satisfies(NuGetVersion.Parse(Version));
        }
    }
}
