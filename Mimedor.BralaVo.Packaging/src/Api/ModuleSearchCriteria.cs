/*
 * Filters for module search: free text, client version, and prerelease and incompatible switches.
 * Sample search uses them as well.
 */
namespace Mimedor.BralaVo.Packaging.Api
{
    public class ModuleSearchCriteria
    {
        public ModuleSearchCriteria(string? searchString, string? clientVersion, bool includePrerelease, bool includeIncompatible)
        {
            SearchString = searchString;
            ClientVersion = clientVersion;
            IncludePrerelease = includePrerelease;
            IncludeIncompatible = includeIncompatible;
        }

        /// <summary>
        /// Both strings may be null and are stored exactly as passed.
        /// </summary>
        public string? SearchString { get; set; }
        public string? ClientVersion { get; set; }
        public bool IncludePrerelease { get; set; }
        public bool IncludeIncompatible { get; set; }
    }
}
